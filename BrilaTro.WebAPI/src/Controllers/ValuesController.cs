/*
 * Twelve POST endpoints take a JSON array in the request body and parse it into a list of one
 * document type. Each passes that list to a data-layer class (BrrowDoc, ReturnDoc,
 * PurchaseRequisition, PurchaseOrder or CreatePOArrive) and wraps the string it returns in a
 * Result, which is serialized back as JSON. Every endpoint runs the same steps in order: log the
 * request, reject a null, blank or empty-array body, deserialize, call the backend, map the
 * returned string onto Success, Message and Data, then serialize and log the reply. Get and Create
 * calls succeed on a non-empty return, which is handed back as Data. Approve and Delete calls
 * succeed on a blank return. Exceptions from parsing or the backend are caught and turned into
 * Success false, with the exception text as Message. Each call builds its own Result and response,
 * and the only shared member used is log.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Security;
using BrilaTro.DataProject;
using BrilaTro.Entity;


namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        #region 借用(生成其他出库)

        /// <summary>
        /// 借用(生成其他出库)
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/OtherOutDoc/Create")]
        [HttpPost]
        public HttpResponseMessage BrrowWDocCreate([FromBody] object JsonData)
        {
            // The logged path differs from the route attribute above, so search logs for this text
            // rather than the route.
            log.Info("接口：api/BrrowDoc/Create");
            // The concatenation calls JsonData.ToString(), so the whole request body is written to
            // the info log. A null body logs just the prefix, because concatenating null adds
            // nothing.
            log.Info("(生成其他出库)传入值：" + JsonData);
            // The response is created up front so that the normal path and the outer catch can
            // both fill this same instance before returning it.
            HttpResponseMessage strJson = new HttpResponseMessage();
            // The Result keeps its initial values until a branch below sets Success, and Message
            // or Data where that branch chooses to.
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            // This holds the serialized Result, which is used both as the response body and as the
            // text of the debug log.
            string message = string.Empty;
            try
            {
                // JsonData arrives as a parsed JSON token, so ToString() gives re-serialized JSON.
                // An empty array sent as "[ ]" or "[\n]" still becomes exactly "[]" and is
                // rejected here with "请传入参数".
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // This inner try gathers parse failures and backend failures under the 调用后台失败
                    // log entry, so the outer catch only sees errors raised outside it.
                    try
                    {
                        // The empty list is a placeholder only. It is either replaced by the
                        // deserialized list or left behind when the rethrow below exits this
                        // block.
                        List<LANTAVIABrrowDoc> jsonData = new List<LANTAVIABrrowDoc>();
                        try
                        {
                            // The body must be a JSON array. An object such as {"a":1} cannot
                            // become a List<LANTAVIABrrowDoc>, so Json.NET throws and the caller
                            // gets the fixed format message. An array like [{}] passes and
                            // produces one element whose properties keep whatever values the
                            // constructor gave them.
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIABrrowDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            // The full parse exception goes only to the log. The caller sees the
                            // fixed Chinese text instead of Json.NET's detail.
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // Throwing a new Exception drops the original parse error. The inner
                            // catch below therefore copies only the fixed text into Message and
                            // logs this exception a second time under 调用后台失败.
                            throw new Exception(result.Message);
                        }

                        // A new BrrowDoc is created for each request, so this method carries no
                        // backend instance from one call to the next.
                        BrrowDoc brrowDoc = new BrrowDoc();
                        // A non-blank return is taken as the created document codes and returned
                        // to the caller as Data. A blank or whitespace return counts as failure.
                        string brrowDocCodes = brrowDoc.ConfirmRd09W(jsonData);
                        // A null return also takes the else branch, because IsNullOrWhiteSpace
                        // accepts null.
                        if (!string.IsNullOrWhiteSpace(brrowDocCodes))
                        {
                            result.Success = true;
                            // The success text is the same fixed string on every endpoint in this
                            // class, so callers have to read Data to tell results apart.
                            result.Message = "接口调用成功！";
                            result.Data = brrowDocCodes;
                        }
                        else
                        {
                            // Message is left as it was (null), while Data echoes the blank return.
                            result.Success = false;
                            result.Data = brrowDocCodes;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Catches exceptions thrown by ConfirmRd09W or by the code around it. The
                        // exception text goes to the caller as Message, and the full stack trace
                        // goes only to the log.
                        log.Error("调用后台失败：" + ex.ToString());
                        // For a parse failure, Message ends up as exactly "JSON格式不正确！". For an
                        // exception from ConfirmRd09W, it is whatever text that exception carries.
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    // Nothing is deserialized on this path and the backend is not called. Only the
                    // request log and the return log are written.
                    result.Success = false;
                    result.Message = "请传入参数";
                }

                // In this method the response is built separately in the try path and the outer
                // catch path, not in a finally block. Both paths must keep setting Content, or the
                // caller receives an empty body.
                message = JsonConvert.SerializeObject(result);
                // Encoding.GetEncoding("UTF-8") gives UTF-8, so StringContent sends the header
                // "application/json; charset=utf-8".
                strJson.Content = new StringContent(message.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                // The debug log records the exact JSON text sent back, which lets it be matched
                // against the request logged above.
                log.Debug("返回值：" + message);
                return strJson;
            }
            catch (Exception ex)
            {
                // Reached only if something outside the inner try throws, such as
                // JsonData.ToString() or the serialization of the result.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
                // The same Result object is reused here. If Data was set before the failure, it is
                // still serialized along with the new Message.
                message = JsonConvert.SerializeObject(result);
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
                // This return log has an operation prefix, unlike the plain 返回值 on the normal
                // path, so the two exits can be told apart in the log.
                log.Debug("借用(生成其他出库)返回值：" + message);
                return strJson;
            }
        }
        #endregion

        #region 归还(生成其他入库)

        /// <summary>
        /// 归还(生成其他入库)
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/OtherInDoc/Create")]
        [HttpPost]
        public HttpResponseMessage ReturnDocWCreate([FromBody] object JsonData)
        {
            // The logged path differs from the route attribute above, so search logs for this text
            // rather than the route.
            log.Info("接口：api/ReturnDoc/Create");
            // The full body text is logged before any check runs, so even rejected requests leave
            // their input in the log.
            log.Info("(生成其他入库)传入值：" + JsonData);
            // Content is assigned either at the end of the try block or in the outer catch. Both
            // exits set it before returning.
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                // This is the same emptiness rule as the borrow endpoint. Null, blank, or an array
                // that re-serializes to "[]" never reaches ReturnDoc.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // Parse and backend failures are caught together here and logged as 调用后台失败.
                    // The outer catch is kept for anything else.
                    try
                    {
                        List<LANTAVIAReturnDoc> jsonData = new List<LANTAVIAReturnDoc>();
                        try
                        {
                            // A body holding a single JSON object instead of an array fails here.
                            // So does any element whose values cannot convert to the property
                            // types of LANTAVIAReturnDoc, such as text given for a numeric
                            // property.
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIAReturnDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // The thrown exception carries only the fixed text. The inner catch
                            // turns it back into the same Message, and the original error survives
                            // only in the log.
                            throw new Exception(result.Message);
                        }

                        // A fresh ReturnDoc is created for each request, mirroring the borrow
                        // endpoint.
                        ReturnDoc returnDoc = new ReturnDoc();
                        // A non-blank string means success and is returned as Data. A blank one
                        // leaves Message untouched and marks the call failed.
                        string returnDocCodes = returnDoc.ConfirmRd08W(jsonData);
                        // For example, a return of "abc" gives Success true with Data "abc". A
                        // return of "", "  " or null gives Success false.
                        if (!string.IsNullOrWhiteSpace(returnDocCodes))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = returnDocCodes;
                        }
                        else
                        {
                            result.Success = false;
                            result.Data = returnDocCodes;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception from ReturnDoc.ConfirmRd08W lands here, and its message
                        // text is shown to the caller unchanged.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    // An empty array, a null body and a blank body all get this same message, so
                    // the caller cannot tell them apart.
                    result.Success = false;
                    result.Message = "请传入参数";
                }

                // The response body is always the serialized Result with UTF-8 JSON content type.
                // Callers read Success rather than the HTTP status, which stays at the default.
                message = JsonConvert.SerializeObject(result);
                // The content type carries a UTF-8 charset, so the Chinese messages reach the
                // caller as UTF-8 bytes.
                strJson.Content = new StringContent(message.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + message);
                return strJson;
            }
            catch (Exception ex)
            {
                // This is reached only when code outside the inner try throws. The response is
                // then rebuilt here with the same encoding and content type.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
                message = JsonConvert.SerializeObject(result);
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("归还(生成其他入库)返回值：" + message);
                return strJson;
            }
        }
        #endregion

        #region 获取请购单

        /// <summary>
        /// 获取请购单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/PurchaseRequisition/Get")]
        [HttpPost]
        public HttpResponseMessage GetPurchaseRequisition([FromBody] object JsonData)
        {
            // This and the later endpoints serialize the result in a finally block, so Content is
            // set on every path, including the outer catch.
            log.Info("接口：api/PurchaseRequisition/Get ");
            // Like the other endpoints, this logs the raw body first, so the log holds the input
            // even for requests that are rejected.
            log.Info("获取请购单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                // The && chain checks null first, so JsonData.ToString() is never called on a null
                // body and cannot throw here for that reason.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAPurchaseRequisition> jsonData = new List<LANTAVIAPurchaseRequisition>();
                        try
                        {
                            // Get, Create, Approve and Delete for requisitions all parse the body
                            // into the same LANTAVIAPurchaseRequisition list type.
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseRequisition>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        // A new data-layer instance is created for each call. Its Get result
                        // decides the outcome below.
                        PurchaseRequisition mat = new PurchaseRequisition();
                        // Only a string with length greater than zero counts as success here.
                        // Whitespace alone still counts, unlike the Create endpoints, which use
                        // IsNullOrWhiteSpace.
                        string mes = mat.Get(jsonData);
                        // If Get returned null, reading Length would throw NullReferenceException.
                        // The inner catch would then report that exception's message instead of
                        // 接口调用失败.
                        if (mes.Length > 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = mes;
                        }
                        else
                        {
                            result.Success = false;
                            // A failed Get sets this fixed Message and leaves Data unset, unlike
                            // the Create endpoints, which leave Message unset and echo the return
                            // in Data.
                            result.Message = "接口调用失败";
                        }

                    }
                    catch (Exception ex)
                    {
                        // The message of any backend exception becomes the caller's Message, while
                        // the stack trace stays in the log.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                // Any exception thrown outside the inner try, including one from
                // JsonData.ToString(), is reported here with its own message.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                // The serialized result is built here so that it is the same for success, backend
                // failure and outer failure. The log line below runs after the finally block.
                message = JsonConvert.SerializeObject(result);
                // Because this runs in finally, Content is assigned even when the outer catch ran,
                // and the method always returns a JSON body.
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取请购单返回值：" + message);
            return strJson;
        }
        #endregion

        #region 创建请购单

        /// <summary>
        /// 创建请购单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/PurchaseRequisition/Create")]
        [HttpPost]
        public HttpResponseMessage CreatePurchaseRequisition([FromBody] object JsonData)
        {
            log.Info("接口：api/PurchaseRequisition/Create ");
            // The raw request body is logged in full, which is the only record of what the caller
            // sent once parsing fails.
            log.Info("创建请购单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                // A body such as [ ] is re-serialized to "[]" and rejected before the backend sees
                // it. A body such as [{}] passes this check.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAPurchaseRequisition> jsonData = new List<LANTAVIAPurchaseRequisition>();
                        try
                        {
                            // Conversion failure is rethrown, so CreatePurchaseRequisition never runs on bad
                            // JSON.
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseRequisition>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            // The parse exception is logged here with its full details. Only the
                            // fixed message is carried forward.
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // The rethrown exception is caught by the catch just below. The caller
                            // therefore sees "JSON格式不正确！" as Message, and the log gets a second
                            // "调用后台失败" entry.
                            throw new Exception(result.Message);
                        }

                        // The same PurchaseRequisition class serves all four requisition routes,
                        // and a new instance is made for each request.
                        PurchaseRequisition mat = new PurchaseRequisition();
                        // A non-blank return is the success result and is passed back as Data.
                        string mes = mat.CreatePurchaseRequisition(jsonData);
                        // For example, "abc" from the backend gives Success true with Data "abc".
                        // A return of "  " gives Success false with Data "  ".
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = mes;
                        }
                        else
                        {
                            // On a blank return, Message stays null and Data carries the blank
                            // string.
                            result.Success = false;
                            result.Data = mes;
                        }

                    }
                    catch (Exception ex)
                    {
                        // This catch receives both the rethrown parse error and any exception from
                        // CreatePurchaseRequisition. Both become Success false with that
                        // exception's text.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    // This is reached for a null, blank or empty-array body. The data layer is not
                    // called.
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                // This is reached only for errors outside the inner try. It still leaves the
                // response to the finally block below.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                // With Json.NET's default settings, null members are written out. A Message left
                // unset therefore appears as null in the JSON rather than being omitted.
                message = JsonConvert.SerializeObject(result);
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The return log is written once, after the finally block, so it records the same text
            // as the response body.
            log.Debug("创建请购单返回值：" + message);
            return strJson;
        }
        #endregion

        #region 审核请购单

        /// <summary>
        /// 审核请购单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/PurchaseRequisition/Approve")]
        [HttpPost]
        public HttpResponseMessage ApprovePurchaseRequisition([FromBody] object JsonData)
        {
            log.Info("接口：api/PurchaseRequisition/Approve");
            // The whole body is logged on entry, before validation, as in every endpoint here.
            log.Info("审核请购单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                // An approval request with an empty array is rejected here with "请传入参数" and never
                // reaches Approve.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAPurchaseRequisition> jsonData = new List<LANTAVIAPurchaseRequisition>();
                        try
                        {
                            // The body must be an array even when approving a single requisition.
                            // A bare object fails to parse and the caller gets "JSON格式不正确！".
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseRequisition>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        // This uses a new PurchaseRequisition instance, the same class used for
                        // Get, Create and Delete.
                        PurchaseRequisition mat = new PurchaseRequisition();
                        // For Approve, the meaning of the return value is inverted. An empty or
                        // whitespace string means success, and any text means failure.
                        string mes = mat.Approve(jsonData);
                        // For example, "" or "  " from Approve gives Success true. Any text, such
                        // as "x", gives Success false. A null return also counts as success,
                        // because IsNullOrWhiteSpace accepts null.
                        if (string.IsNullOrWhiteSpace(mes))
                        {
                            // No Data is set on success, so the caller receives only Success and
                            // Message.
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            // The text returned by Approve is not passed on. The caller only gets
                            // the fixed "接口调用失败" message.
                            result.Success = false;
                            result.Message = "接口调用失败";
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception thrown by Approve is reported with its own text, unlike a
                        // non-blank return, which is replaced by the fixed failure message.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                // Serialization happens here for every path, including rejection of an empty body
                // and a failure in the outer catch.
                message = JsonConvert.SerializeObject(result);
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("审核请购单返回值：" + message);
            return strJson;
        }
        #endregion

        #region 删除请购单

        /// <summary>
        /// 删除请购单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/PurchaseRequisition/Delete")]
        [HttpPost]
        public HttpResponseMessage DeletePurchaseRequisition([FromBody] object JsonData)
        {
            // The route and this log line name requisitions, so search the logs by this text for
            // delete calls.
            log.Info("接口：api/PurchaseRequisition/Delete");
            // The log text here names arrival notes although the route and the call below concern
            // purchase requisitions.
            log.Info("删除到货单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                // The same emptiness guard as the other endpoints applies, so deleting with an
                // empty list is refused before any backend call.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAPurchaseRequisition> jsonData = new List<LANTAVIAPurchaseRequisition>();
                        try
                        {
                            // Deletion parses into LANTAVIAPurchaseRequisition, the same element
                            // type used for creating and approving requisitions.
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseRequisition>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        // A fresh data-layer instance is made for the delete, and its Delete
                        // result decides success.
                        PurchaseRequisition mat = new PurchaseRequisition();
                        // As with Approve, a blank return means success, and any returned text is
                        // replaced by "接口调用失败".
                        string mes = mat.Delete(jsonData);
                        // A null, empty or whitespace-only return all count as a successful
                        // delete.
                        if (string.IsNullOrWhiteSpace(mes))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = "接口调用失败";
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from Delete reach the caller with their own message, while a
                        // textual failure return does not.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                message = JsonConvert.SerializeObject(result);
                // Content is set in finally, so the delete response is a serialized Result on
                // every path.
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The return log uses the same arrival-note wording as the request log above.
            log.Debug("删除到货单返回值：" + message);
            return strJson;
        }
        #endregion

        #region 获取采购订单

        /// <summary>
        /// 获取采购订单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/PurchaseOrder/Get")]
        [HttpPost]
        public HttpResponseMessage GetPurchaseOrder([FromBody] object JsonData)
        {
            log.Info("接口：api/PurchaseOrder/Get");
            // The request body is logged before parsing. A malformed body therefore appears in the
            // log next to its 转换失败 entry.
            log.Info("获取采购订单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                // The guard stops at the null test first, so a missing body gives "请传入参数" rather
                // than an exception.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAPurchaseOrder> jsonData = new List<LANTAVIAPurchaseOrder>();
                        try
                        {
                            // Get, Create, Approve and Delete for purchase orders all parse the
                            // body into the same LANTAVIAPurchaseOrder list type.
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseOrder>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        PurchaseOrder purchaseOrder = new PurchaseOrder();
                        // The backend's string is passed back unchanged as Data when it is
                        // non-empty.
                        string mes = purchaseOrder.GET(jsonData);
                        // Success means a length greater than zero, so a whitespace-only string
                        // still counts as success.
                        if (mes.Length > 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = mes;
                        }
                        else
                        {
                            result.Success = false;
                            // Only an empty string reaches this branch. A null return throws at
                            // the Length check and is reported by the catch below instead.
                            result.Message = "接口调用失败";
                        }

                    }
                    catch (Exception ex)
                    {
                        // The exception's message becomes the caller's Message, and the stack
                        // trace goes only to the log.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                // Errors raised outside the inner try land here. The finally block still writes
                // the response.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                // Serializing in finally means the response always carries the final state of
                // result, whichever catch last changed it.
                message = JsonConvert.SerializeObject(result);
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取采购订单返回值：" + message);
            return strJson;
        }
        #endregion

        #region 创建采购订单

        /// <summary>
        /// 创建采购订单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/PurchaseOrder/Create")]
        [HttpPost]
        public HttpResponseMessage CreatePurchaseOrder([FromBody] object JsonData)
        {
            log.Info("接口：api/PurchaseOrder/Create");
            // The raw order data is logged in full before any check.
            log.Info("创建采购订单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                // Guard order matters: the null test must come first, because the two later tests
                // call JsonData.ToString().
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAPurchaseOrder> jsonData = new List<LANTAVIAPurchaseOrder>();
                        try
                        {
                            // Conversion failure here is rethrown, so CreateLANTAVIAPurchaseOrder is
                            // only called with successfully parsed input.
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseOrder>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // This is caught by the catch directly below, which copies the same
                            // text into Message.
                            throw new Exception(result.Message);
                        }

                        // A new PurchaseOrder is created for each call, and its
                        // CreateLANTAVIAPurchaseOrder return decides the outcome.
                        PurchaseOrder purchaseOrder = new PurchaseOrder();
                        // A non-blank return means the order was created, and it is returned as
                        // Data.
                        string mes = purchaseOrder.CreateLANTAVIAPurchaseOrder(jsonData);
                        // For example, "abc" gives Success true with Data "abc". "" or null gives
                        // Success false, with Data holding that same value.
                        if (!string.IsNullOrWhiteSpace(mes))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = mes;
                        }
                        else
                        {
                            // Message is not set on this path, so it serializes as null unless
                            // something set it earlier.
                            result.Success = false;
                            result.Data = mes;
                        }
                    }
                    catch (Exception ex)
                    {
                        // This reports both the rethrown parse failure and any backend exception,
                        // each with its own message text.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    // No backend call is made on this path.
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                // The serialized text is reused by the debug log after the finally block.
                message = JsonConvert.SerializeObject(result);
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建采购订单返回值：" + message);
            return strJson;
        }
        #endregion

        #region 审核采购订单

        /// <summary>
        /// 审核采购订单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/PurchaseOrder/Approve")]
        [HttpPost]
        public HttpResponseMessage ApprovePurchaseOrder([FromBody] object JsonData)
        {
            log.Info("接口：api/PurchaseOrder/Approve");
            // The whole request body is logged on entry.
            log.Info("审核采购订单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAPurchaseOrder> jsonData = new List<LANTAVIAPurchaseOrder>();
                        try
                        {
                            // A non-array body, or values that cannot be converted to the
                            // LANTAVIAPurchaseOrder property types, fails here.
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseOrder>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        // The same PurchaseOrder class handles Get, Create, Approve and Delete,
                        // with a new instance for each request.
                        PurchaseOrder purchaseOrder = new PurchaseOrder();
                        // A blank or whitespace return means approval succeeded. Any other text is
                        // reported only as "接口调用失败".
                        string mes = purchaseOrder.Approve(jsonData);
                        // For example, "" from Approve gives Success true, and "x" gives Success
                        // false. A null return also counts as success.
                        if (string.IsNullOrWhiteSpace(mes))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            // The returned text is dropped here and is not written to this
                            // method's log either. Only the fixed failure text reaches the caller.
                            result.Message = "接口调用失败";
                        }

                    }
                    catch (Exception ex)
                    {
                        // Unlike a textual failure return, an exception's message is passed
                        // through to the caller.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                message = JsonConvert.SerializeObject(result);
                // As in the other finally-style endpoints, Content is assigned on every path
                // before the return.
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("审核采购订单返回值：" + message);
            return strJson;
        }
        #endregion

        #region 删除采购订单

        /// <summary>
        /// 删除采购订单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/PurchaseOrder/Delete")]
        [HttpPost]
        public HttpResponseMessage DeletePurchaseOrder([FromBody] object JsonData)
        {
            log.Info("接口：api/PurchaseOrder/Delete");
            // The request body is logged in full before the guard runs.
            log.Info("删除采购订单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAPurchaseOrder> jsonData = new List<LANTAVIAPurchaseOrder>();
                        try
                        {
                            // Deleting parses into the same LANTAVIAPurchaseOrder list type as
                            // approving and creating.
                            jsonData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseOrder>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        // A fresh PurchaseOrder instance performs the delete. Its string result
                        // decides success.
                        PurchaseOrder purchaseOrder = new PurchaseOrder();
                        // A blank return means deletion succeeded. Non-blank text is discarded in
                        // favour of the fixed failure message.
                        string mes = purchaseOrder.Delete(jsonData);
                        // A blank, whitespace-only or null return all count as a successful
                        // delete.
                        if (string.IsNullOrWhiteSpace(mes))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            // Whatever text Delete returned is replaced by this fixed message, and
                            // Data stays unset.
                            result.Message = "接口调用失败";
                        }

                    }
                    catch (Exception ex)
                    {
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        // An exception from Delete reaches the caller with its own message text.
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                message = JsonConvert.SerializeObject(result);
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除采购订单返回值：" + message);
            return strJson;
        }
        #endregion


        #region 获取 创建到货单

        /// <summary>
        /// 获取到货单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/CreatePOArrive/Get")]
        [HttpPost]
        public HttpResponseMessage Get([FromBody] object JsonData)
        {
            log.Info("接口：api/CreatePOArrive/Get");
            // The arrival-note request body is logged before any validation.
            log.Info("获取到货单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                // A null, blank or empty-array body is refused here and never reaches
                // CreatePOArrive.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // ICSPOArrive is the element type for both arrival-note endpoints, Get and
                        // Create.
                        List<ICSPOArrive> jsonData = new List<ICSPOArrive>();
                        try
                        {
                            // A bare JSON object instead of an array cannot be read as
                            // List<ICSPOArrive>, so the caller gets "JSON格式不正确！".
                            jsonData = JsonConvert.DeserializeObject<List<ICSPOArrive>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        // A new CreatePOArrive is made for each request. Its Get method supplies
                        // the Data string.
                        CreatePOArrive poArrive = new CreatePOArrive();
                        string mes = poArrive.Get(jsonData);
                        // Success is any return of length greater than zero, which is then passed
                        // back as Data.
                        if (mes.Length > 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = mes;
                        }
                        else
                        {
                            result.Success = false;
                            // Only an empty return reaches this fixed failure. A null return
                            // throws at Length and is reported by the catch below.
                            result.Message = "接口调用失败";
                        }

                    }
                    catch (Exception ex)
                    {
                        // The exception text becomes the caller's Message. The full details are
                        // only in the log.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                message = JsonConvert.SerializeObject(result);
                // Set in finally, so every exit returns a JSON body with a UTF-8 content type.
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取到货单返回值：" + message);
            return strJson;
        }
        #endregion

        #region 创建到货单

        /// <summary>
        /// 创建到货单
        /// </summary>
        /// <param name="JsonData"></param>
        [Route("api/CreatePOArrive/Create")]
        [HttpPost]
        public HttpResponseMessage Create([FromBody] object JsonData)
        {
            log.Info("接口：api/CreatePOArrive/Create");
            // The request body is logged in full before checks or parsing.
            log.Info("创建到货单传入值：" + JsonData);
            HttpResponseMessage strJson = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string message = string.Empty;
            try
            {
                // The && order ensures JsonData.ToString() runs only on a non-null body.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<ICSPOArrive> jsonData = new List<ICSPOArrive>();
                        try
                        {
                            // Conversion failure is rethrown, so CreatePUArrive never receives an
                            // empty list because of bad JSON.
                            jsonData = JsonConvert.DeserializeObject<List<ICSPOArrive>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // This is caught by the catch below, so the caller's Message is
                            // "JSON格式不正确！".
                            throw new Exception(result.Message);
                        }

                        CreatePOArrive poArrive = new CreatePOArrive();
                        // CreatePUArrive receives the parsed list, and its returned string decides
                        // success and becomes Data.
                        string mes = poArrive.CreatePUArrive(jsonData);
                        // This endpoint uses Length > 0 rather than IsNullOrWhiteSpace, unlike the
                        // other Create endpoints, so a whitespace-only return counts as success
                        // here.
                        if (mes.Length > 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = mes;
                        }
                        else
                        {
                            // Message is left unset on this path, and Data echoes the empty
                            // return.
                            result.Success = false;
                            // Data receives the same empty string that was tested above. A null
                            // return never gets this far, because Length throws first.
                            result.Data = mes;
                        }

                    }
                    catch (Exception ex)
                    {
                        // This catch reports the rethrown parse error and any exception from
                        // CreatePUArrive, including a null-return NullReferenceException.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    // An empty, blank or null body gets this message, and nothing is created.
                    result.Success = false;
                    result.Message = "请传入参数";
                }

            }
            catch (Exception ex)
            {
                // This handles errors raised outside the inner try. The finally block below still
                // produces the response.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                message = JsonConvert.SerializeObject(result);
                // The same UTF-8 JSON content is built on every path here, as in the other
                // finally-style endpoints.
                strJson.Content = new StringContent(message, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The logged text is exactly the body returned to the caller, since it is assigned in
            // the finally block just above.
            log.Debug("创建到货单返回值：" + message);
            return strJson;
        }
        #endregion
    }
}
