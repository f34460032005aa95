/*
 * Exposes POST actions on the partial ValuesController. Each action takes a raw JSON body, turns
 * it into a typed list of document rows, and hands that list to one backend document class that
 * creates or approves an inventory document. Every action follows the same path: reject a null,
 * blank or exact "[]" body, deserialize with Newtonsoft.Json, call the backend once with the whole
 * list, then map the returned code or boolean into a Result with Success, Message and sometimes
 * Data. That Result is serialized and returned as UTF-8 application/json content. No action sets a
 * status code, so callers must read Success rather than the HTTP status. The actions share only
 * the class's log and keep no state between requests.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using System.Web;
using BrilaTro.Entity;
using Newtonsoft.Json;
using BrilaTro.DataProject;

namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        //无源头调入
        //api/OneStepNoTransferDocIn/Create
        [Route("api/OneStepNoTransferDocIn/Create")]
        [HttpPost]
        public HttpResponseMessage TransferDocNOIn([FromBody] object JsonData)
        {
            string DocCode = null;
            log.Info("接口：api/OneStepNoTransferDocIn/Create");
            // Created before the outer try so that the normal path and the outer catch fill the
            // same response object. Its status stays at the default 200 OK even when Success ends
            // up false.
            HttpResponseMessage result = new HttpResponseMessage();
            // r is filled step by step, and a later step overwrites what an earlier one set, so
            // only the last assignment to Message reaches the caller.
            Result r = new Result();
            string json = string.Empty;

            try
            {
                // Example: a null body or the text [] skips the backend and answers Success false
                // with the prompt to pass parameters. Only the exact text "[]" is caught here. Any
                // other spelling of input goes on to the deserializer and, if it parses, to the
                // backend.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // The raw body is logged before parsing, so input that fails to parse can
                    // still be read in the log.
                    log.Info("\r\n 生成无源头调拨单 JSON数据：" + JsonData.ToString() + "\r\n");
                    try
                    {
                        // The empty list is only a starting value. It is replaced by whatever
                        // DeserializeObject returns before any use.
                        List<LANTAVIATransfer> Json = new List<LANTAVIATransfer>();
                        try
                        {
                            // If this throws, the catch below rethrows, and the backend is not called.
                            Json = JsonConvert.DeserializeObject<List<LANTAVIATransfer>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            // The full exception goes to the log, while the caller only gets the
                            // fixed message.
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // The thrown message equals r.Message. The catch around this block
                            // logs it a second time as a backend failure and copies ex.Message
                            // back into r.Message, so the caller still sees the fixed format-error
                            // text.
                            throw new Exception(r.Message);
                        }
                        TransferDoc TransferDoc = new TransferDoc();
                        // NOConfirmTransIN receives every parsed row in a single call and returns
                        // a document code string, which decides success below.
                        DocCode = TransferDoc.NOConfirmTransIN(Json);

                        // Example: a returned code "A001" gives Success true with Data "A001". A
                        // null, "" or "   " code gives Success false, and that same blank value is
                        // still copied into Data.
                        if (!string.IsNullOrWhiteSpace(DocCode))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = DocCode;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = "接口调用失败！";
                            r.Data = DocCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached both by the format error rethrown above and by any exception
                        // from the backend call. Either way the exception's own message becomes
                        // the caller's Message.
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                // Serialization sits inside the outer try, so an exception here is answered by the
                // outer catch, which serializes r again with that exception's message.
                json = JsonConvert.SerializeObject(r);
                // Encoding.GetEncoding("UTF-8") is the same encoding as Encoding.UTF8.
                // StringContent adds it as the charset of the application/json content type.
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the inner try land here, such as one from reading
                // JsonData, logging, or serializing the Result. Parse and backend errors are
                // handled by the inner catch.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
        }


        //调拨出入
        //api/OneStepTransferDoc/Create
        [Route("api/OneStepTransferDoc/Create")]
        [HttpPost]
        public HttpResponseMessage TransferDocSIn([FromBody] object JsonData)
        {
            string DocCode = null;
            log.Info("接口：api/OneStepTransferDoc/Create");
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                // Same guard as the no-source transfer action: a null, whitespace or exact "[]"
                // body never reaches the backend.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    log.Info("\r\n 生成调拨单 JSON数据：" + JsonData.ToString() + "\r\n");
                    try
                    {
                        List<LANTAVIATransfer> Json = new List<LANTAVIATransfer>();
                        try
                        {
                            // Uses the same LANTAVIATransfer row type as the no-source transfer
                            // action. The two actions differ only in the backend method called and
                            // the log text.
                            Json = JsonConvert.DeserializeObject<List<LANTAVIATransfer>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        TransferDoc TransferDoc = new TransferDoc();
                        // ConfirmTrans takes the whole list and returns a document code. As in the
                        // no-source action, a null or blank code counts as failure and is still
                        // copied into Data.
                        DocCode = TransferDoc.ConfirmTrans(Json);

                        if (!string.IsNullOrWhiteSpace(DocCode))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = DocCode;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = "接口调用失败！";
                            r.Data = DocCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches both the rethrown format error and exceptions from ConfirmTrans.
                        // The message of either becomes the caller's Message.
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                // Reached on every path through the guard, including the parameter prompt, so each
                // outcome is serialized the same way.
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
        }

        //其他入库单（杂收）（01 审核）
        //api/OtherInDoc/Approve
        [Route("api/OtherInDoc/Approve")]
        [HttpPost]
        public HttpResponseMessage APIConfirmRdrecord08([FromBody] object JsonData)
        {
            log.Info("接口：api/OtherInDoc/Approve");
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                // Example: an empty POST or [] gives Success false with the parameter prompt, and
                // ConfirmRd08 is not called.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    log.Info("\r\n 审核其他入库单(杂收) JSON数据：" + JsonData.ToString() + "\r\n");
                    try
                    {
                        List<LANTAVIAOtherInDoc> Json = new List<LANTAVIAOtherInDoc>();
                        try
                        {
                            // The rows are read as LANTAVIAOtherInDoc. The two-step transfer-in
                            // action below uses the same type and backend method.
                            Json = JsonConvert.DeserializeObject<List<LANTAVIAOtherInDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OtherInDoc OtherInDoc = new OtherInDoc();
                        // ConfirmRd08 returns the approved document's code as a string. The check
                        // below reads its Length directly, so this call is expected to return a
                        // non-null string.
                        String docCode = OtherInDoc.ConfirmRd08(Json);
                        // Any non-empty code counts as success, including one made only of spaces.
                        // The transfer and create actions test with IsNullOrWhiteSpace instead.
                        if (docCode.Length > 0)
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = docCode;
                        }
                        else
                        {
                            // On this failure path Data is left unset, unlike the transfer
                            // actions, which copy the blank code into Data.
                            r.Success = false;
                            r.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // A NullReferenceException from reading Length on a null code would also
                        // end here, and its message would become the caller's Message.
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
        }

        //其他出库单（杂发）（03 生成）
        //api/OtherOutDoc/Create
        [HttpPost]
        public HttpResponseMessage OtherOutDocCreate([FromBody] object JsonData)
        {
            // This action carries no Route attribute, unlike the others here, so attribute routing
            // does not bind it to the path written in the comment above.
            log.Info("接口：api/OtherOutDoc/Create");

            // The body is logged before the null check. Concatenating a null JsonData with a
            // string yields just the prefix, so this line does not throw.
            log.Info("生成其他出库传入值：" + JsonData);

            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                // The raw body has already been logged above, so this branch does not log it again
                // before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The body is read as LANTAVIABrrowDoc rows and passed to a BrrowDoc
                        // instance, not to the OtherOutDoc class used by the approve action below.
                        List<LANTAVIABrrowDoc> Json = new List<LANTAVIABrrowDoc>();
                        try
                        {
                            Json = JsonConvert.DeserializeObject<List<LANTAVIABrrowDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }

                        BrrowDoc OtherOutDoc = new BrrowDoc();
                        // ConfirmRd09W returns the code of the created document. A null or blank
                        // code is treated as failure.
                        String docCode = OtherOutDoc.ConfirmRd09W(Json);
                        if (!string.IsNullOrWhiteSpace(docCode))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = docCode;
                        }
                        else
                        {
                            // No Message is set on this path. The caller gets Success false with
                            // whatever value ConfirmRd09W returned in Data, and Message is left at
                            // its default unless the parse step above set it.
                            r.Success = false;
                            r.Data = docCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers both the rethrown format error and exceptions from ConfirmRd09W.
                        // Only here and in the format and parameter branches is Message set on
                        // failure.
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");

                // The success and handled-failure paths both log the serialized Result under the
                // same label used by the outer catch.
                log.Debug("生成其他出库返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");

                log.Debug("生成其他出库返回值：" + json);
                return result;
            }
        }

        //其他出库单（杂发）（02 审核）
        //api/OtherOutDoc/Approve
        [Route("api/OtherOutDoc/Approve")]
        [HttpPost]
        public HttpResponseMessage APIConfirmRdrecord09([FromBody] object JsonData)
        {
            log.Info("接口：api/OtherOutDoc/Approve");
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                // Same guard as the other actions: null, whitespace or the exact text "[]" stops
                // before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    log.Info("\r\n 审核其他出库单(杂发) JSON数据：" + JsonData.ToString() + "\r\n");
                    try
                    {
                        List<LANTAVIAOtherOutDoc> Json = new List<LANTAVIAOtherOutDoc>();
                        try
                        {
                            // Rows are parsed as LANTAVIAOtherOutDoc, the same type the two-step
                            // transfer-out action uses.
                            Json = JsonConvert.DeserializeObject<List<LANTAVIAOtherOutDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OtherOutDoc OtherOutDoc = new OtherOutDoc();
                        // ConfirmRd09 returns the approved document's code. The Length check below
                        // requires a non-null string.
                        String docCode = OtherOutDoc.ConfirmRd09(Json);
                        // Any non-empty code, even whitespace, counts as success. An empty code
                        // gives Success false with no Data.
                        if (docCode.Length > 0)
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = docCode;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Format errors and backend exceptions both end here with Success false
                        // and the exception's message.
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
        }

        //拆卸单（12 审核）
        //api/DisassemblyDoc/Approve
        [Route("api/DisassemblyDoc/Approve")]
        [HttpPost]
        public HttpResponseMessage APIConfirmDismrecord01([FromBody] object JsonData)
        {
            log.Info("接口：api/DisassemblyDoc/Approve");
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                // Example: a body of [] returns the parameter prompt without creating a
                // DisassemblyDoc.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    log.Info("\r\n 审核拆卸单 JSON数据：" + JsonData.ToString() + "\r\n");
                    try
                    {
                        List<LANTAVIADisassemblyDoc> Json = new List<LANTAVIADisassemblyDoc>();
                        try
                        {
                            // Parsing uses LANTAVIADisassemblyDoc, so the body must be a JSON
                            // array of those rows or the fixed format error is returned.
                            Json = JsonConvert.DeserializeObject<List<LANTAVIADisassemblyDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        DisassemblyDoc disassembly = new DisassemblyDoc();
                        // Dismrecord01 returns only a boolean, so this action never fills Data.
                        // The caller learns nothing beyond Success and Message.
                        Boolean jsonbool = disassembly.Dismrecord01(Json);
                        // false and an exception both end with Success false, but false gives the
                        // fixed failure text while an exception passes its own message through.
                        if (!jsonbool)
                        {
                            r.Success = false;
                            r.Message = "接口调用失败！";
                        }
                        else
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The fixed format-error text from the parse step also arrives here and is
                        // copied into Message unchanged.
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
        }

        //调拨两步调入（01 审核)
        //api/TwoStepTransferDocIn/Approve
        [Route("api/TwoStepTransferDocIn/Approve")]
        [HttpPost]
        public HttpResponseMessage APIConfirmRdrecord08Two([FromBody] object JsonData)
        {
            log.Info("接口：api/TwoStepTransferDocIn/Approve");
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                // Same guard as the other approve actions: a null, blank or "[]" body never
                // reaches ConfirmRd08.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // Only this log text tells the two-step transfer-in call apart from a plain
                    // other-in approval in the log.
                    log.Info("\r\n 审核其他入库单(两步调入) JSON数据：" + JsonData.ToString() + "\r\n");
                    try
                    {
                        List<LANTAVIAOtherInDoc> Json = new List<LANTAVIAOtherInDoc>();
                        try
                        {
                            // Uses the same LANTAVIAOtherInDoc type as api/OtherInDoc/Approve, so
                            // both routes accept the same body shape.
                            Json = JsonConvert.DeserializeObject<List<LANTAVIAOtherInDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OtherInDoc OtherInDoc = new OtherInDoc();
                        // Calls the same ConfirmRd08 as the other-in approve action. Both routes
                        // run identical backend logic and return the same Result shape.
                        String docCode = OtherInDoc.ConfirmRd08(Json);
                        // As in the other-in approval, a non-empty code means success, and an
                        // empty one gives Success false without Data.
                        if (docCode.Length > 0)
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = docCode;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
        }

        //调拨两步调出（01 审核)
        //api/TwoStepTransferDocOut/Approve
        [Route("api/TwoStepTransferDocOut/Approve")]
        [HttpPost]
        public HttpResponseMessage APIConfirmRdrecord09Two([FromBody] object JsonData)
        {
            log.Info("接口：api/TwoStepTransferDocOut/Approve");
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // Only this log text marks the call as a two-step transfer-out. The parsing
                    // and backend call match api/OtherOutDoc/Approve.
                    log.Info("\r\n 审核其他出库单(两步调出) JSON数据：" + JsonData.ToString() + "\r\n");
                    try
                    {
                        List<LANTAVIAOtherOutDoc> Json = new List<LANTAVIAOtherOutDoc>();
                        try
                        {
                            // Same LANTAVIAOtherOutDoc row type as the other-out approve action,
                            // so the same JSON body works on both routes.
                            Json = JsonConvert.DeserializeObject<List<LANTAVIAOtherOutDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OtherOutDoc OtherOutDoc = new OtherOutDoc();
                        // Calls the same ConfirmRd09 as the other-out approve action, with the
                        // same Length-based success test below.
                        String docCode = OtherOutDoc.ConfirmRd09(Json);
                        if (docCode.Length > 0)
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = docCode;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + json);
                return result;
            }
        }

        /// <summary>由领料单生成委外出库单
        /// </summary>
        //委外材料出库单（26 生成）
        [Route("api/OOIssueDocByPU/Create")]
        [HttpPost]
        public HttpResponseMessage CreateOOIssueDocBYPU([FromBody] object JsonData)
        {
            log.Info("接口：api/OOIssueDocByPU/Create");

            // The body is logged before the null check. A null JsonData only logs the label.
            log.Info("委外材料出库(领料单)传入值：" + JsonData);

            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // Declared with var but typed by its initializer as
                        // List<LANTAVIARdrecord11>, which fixes the shape the body must parse
                        // into.
                        var erJson = new List<LANTAVIARdrecord11>();
                        try
                        {
                            erJson = JsonConvert.DeserializeObject<List<LANTAVIARdrecord11>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        // The parsed rows go to an MOIssueDoc instance, whose MaterialAppVouchs
                        // returns the code of the created document.
                        MOIssueDoc OtherOutDoc = new MOIssueDoc();
                        string docCode = OtherOutDoc.MaterialAppVouchs(erJson);
                        // Example: a returned code "B002" gives Success true and Data "B002". A
                        // null or blank code takes the else branch.
                        if (!string.IsNullOrWhiteSpace(docCode))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = docCode;
                        }
                        else
                        {
                            r.Success = false;
                            // Message takes the failed code itself, so the caller receives Success
                            // false with a null or blank Message and no Data.
                            r.Message = docCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches the rethrown format error and any exception from
                        // MaterialAppVouchs. The exception's message replaces whatever Message
                        // held.
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch(Exception ex)
            {
                // Reached only by exceptions outside the inner try. Unlike the other actions, this
                // catch does not serialize, because the finally block does it for every path.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // Unlike the other actions, serialization sits in a finally block, so the response
                // content is built once after whichever path ran. An exception thrown inside this
                // block is not caught here and leaves the method.
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            // Runs after the finally block on every path that completes it, so this is the single
            // log of the returned JSON for this action.
            log.Debug("委外材料出库(领料单)返回值：" + json);
            return result;            
        }
        //委外材料出库单（27 审核）
        //api/OOIssueDoc/Approve
        [Route("api/OOIssueDoc/Approve")]
        [HttpPost]
        public HttpResponseMessage MOIssueDocApprove([FromBody] object JsonData)
        {
            log.Info("接口：api/OOIssueDoc/Approve");

            log.Info("审核材料出库传入值：" + JsonData);

            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                // Example: a null body or [] returns the parameter prompt, and no
                // MOIssueDocApprove instance is created.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<ICSMOIssueDocApprove> hJson = new List<ICSMOIssueDocApprove>();
                        try
                        {
                            // The body must be a JSON array of ICSMOIssueDocApprove rows. Any
                            // parse failure returns the fixed format-error text.
                            hJson = JsonConvert.DeserializeObject<List<ICSMOIssueDocApprove>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        MOIssueDocApprove OtherOutDoc = new MOIssueDocApprove();
                        // ConfirmRd11 returns a boolean rather than a code, so this action never
                        // sets Data. Only Success and Message vary.
                        Boolean docCode = OtherOutDoc.ConfirmRd11(hJson);
                        // false gives the fixed failure text. A thrown exception instead passes
                        // its own message through the catch below.
                        if (!docCode)
                        {
                            r.Success = false;
                            r.Message = "接口调用失败！";
                        }
                        else
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Handles both the rethrown format error and exceptions raised inside
                        // ConfirmRd11.
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");

                log.Debug("返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                // The outer catch logs with a different label from the normal path, which helps
                // tell the two apart in the log.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");

                log.Debug("审核材料出库返回值：" + json);
                return result;
            }
        }

        //委外材料出库单（27新 审核）
        //api/OOIssueDocnew/Approve
        [Route("api/OOIssueDocnew/Approve")]
        [HttpPost]
        public HttpResponseMessage MOIssueDocApprove1([FromBody] object JsonData)
        {
            log.Info("接口：api/OOIssueDocnew/Approve");

            log.Info("审核材料出库传入值：" + JsonData);

            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string json = string.Empty;

            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<ICSMOIssueDocApprove> hJson = new List<ICSMOIssueDocApprove>();
                        try
                        {
                            // Parses into the same ICSMOIssueDocApprove type as
                            // api/OOIssueDoc/Approve, so both approve routes accept the same body.
                            hJson = JsonConvert.DeserializeObject<List<ICSMOIssueDocApprove>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        MOIssueDocApprove OtherOutDoc = new MOIssueDocApprove();
                        // The only difference from the previous approve action is the call to
                        // ConfirmRd11new instead of ConfirmRd11. The guard, parsing and result
                        // mapping are identical.
                        Boolean docCode = OtherOutDoc.ConfirmRd11new(hJson);
                        // As before, false gives the fixed failure text with no Data, and true
                        // gives the success text.
                        if (!docCode)
                        {
                            r.Success = false;
                            r.Message = "接口调用失败！";
                        }
                        else
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Format errors and exceptions from ConfirmRd11new both end here, with the
                        // exception's message sent back to the caller.
                        log.Error("调用后台失败：" + ex.ToString());
                        r.Success = false;
                        r.Message = ex.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }

                // Handled failures and successes share this serialization. The outer catch below
                // builds the same content shape with its own message.
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");

                log.Debug("返回值：" + json);
                return result;
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                json = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(json, Encoding.GetEncoding("UTF-8"), "application/json");

                log.Debug("审核材料出库返回值：" + json);
                return result;
            }
        }
    }
}
