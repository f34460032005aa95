/*
 * Exposes HTTP POST endpoints that each take a JSON array from the request body, turn it into a
 * list of entity objects, and pass that list to one data-layer method. Each action follows the
 * same path. It rejects a null, blank or [] body, deserializes the text with Json.NET, calls the
 * data layer, maps the return value onto a Result's Success, Message and Data, and then serializes
 * that Result as the UTF-8 JSON body. The response status is never set, so it stays 200 OK on
 * every path and callers must read Success to learn the outcome. The actions share no state beyond
 * the log field, and each creates its own data-layer object per request. What counts as success
 * differs between actions, so each mapping is noted where the decision is made.
 */
using BrilaTro.DataProject;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        #region 采购退货返回管理
        /// <summary>
        /// 接口：采购退货返回管理
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/PurchaseReturnBack/Get")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage GETPurchaseReturnBack([FromBody] object JsonData)
        {
            // The route and raw body are logged before any check, so the request is recorded even
            // when validation or parsing fails later.
            log.Info("接口：api/PurchaseReturnBack/Get");
            log.Info("创建物料检验单传入值：" + JsonData);
            // The response and the Result are created outside the try, so the finally block can
            // fill the body on every path. A new HttpResponseMessage starts with status 200 and
            // nothing here changes it.
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            // res stays empty until the finally block serializes result. The Debug log after the
            // try reads it, so that log always shows the JSON actually sent.
            string res = string.Empty;
            try
            {
                // The guard needs a non-null body whose text is neither blank nor exactly []. A
                // missing body, an empty string or an empty array skips the data layer and returns
                // Success=false with the 请传入参数 message. JsonData.ToString() is evaluated up to
                // three times here and once more for parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {


                    // This inner try turns any exception from parsing or from the data-layer call
                    // into Success=false carrying that exception's Message. Such failures
                    // therefore never reach the outer catch.
                    try
                    {
                        List<LANTAVIAPurchaseReturnBack> LIST = new List<LANTAVIAPurchaseReturnBack>();
                        // If this parse throws, the catch below rethrows before the data-layer call.
                        try
                        {
                            // Json.NET throws when the text is a JSON object instead of an array,
                            // or when an element's value cannot be converted to the entity's
                            // property type; both cases are handled just below.
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReturnBack>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            // The original parse exception is only logged. The rethrown exception
                            // carries just the fixed message, and the inner catch copies it into
                            // result.Message. The Success and Message set here are overwritten
                            // there with the same values.
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        // A fresh data-layer object is created for each request, so nothing
                        // carries over between calls.
                        PurchaseReturnBack PurchaseReturnBack = new PurchaseReturnBack();
                        string error = PurchaseReturnBack.Get(LIST);
                        // Get returns the returns found as JSON (it throws when there are none);
                        // that text is the success and is passed back as Data.
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = error;
                        }
                        else
                        {
                            // A null, empty or whitespace-only return lands here. Message receives
                            // that same text, so the client gets Success=false with a blank or
                            // null message and no Data.
                            result.Success = false;
                            result.Message = error;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Both a parse failure and an exception thrown by Get end here. The log
                        // keeps the full exception text with its stack, while the client receives
                        // only ex.Message; for a parse failure that is JSON格式不正确！.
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
                // This is reached only when something outside the inner try throws, such as the
                // ToString calls in the guard. Exceptions inside the inner try are already handled
                // there.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                // This runs after either catch as well as on normal completion, so the client
                // always gets the Result as JSON with whatever Success, Message and Data were set
                // above.
                res = JsonConvert.SerializeObject(result);
                // The body is sent as application/json encoded in UTF-8, so the Chinese message
                // texts arrive intact.
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The response is logged at Debug level, unlike the Info-level request logs, so it
            // appears only when Debug is enabled for this logger.
            log.Debug("创建物料检验单返回值：" + res);
            return JsonResult;
        }
        #endregion

        #region 获取采购红字入库单
        /// <summary>
        /// 接口：获取采购红字入库单
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/PurchaseReceiveDoctNegative/Get")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage GetPurchaseReceiveDoctNegative([FromBody] object JsonData)
        {
            // Uses the same request pipeline as GETPurchaseReturnBack. Only the entity type, the
            // data-layer call and the success test differ.
            log.Info("接口：api/PurchaseReceiveDoctNegative/Get");
            log.Info("获取采购红字入库单传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                // The guard works the same way as in GETPurchaseReturnBack: a null, blank or []
                // body returns 请传入参数 without calling the data layer.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {


                    try
                    {
                        // LANTAVIAPurchaseReceiveDoc is the element type shared by the get,
                        // create, approve and delete actions that use PurchaseReceiveDoctNegative.
                        List<LANTAVIAPurchaseReceiveDoc> LIST = new List<LANTAVIAPurchaseReceiveDoc>();
                        try
                        {
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // The rethrow skips the data-layer call. The inner catch then reports
                            // JSON格式不正确！ as the message.
                            throw new Exception(result.Message);
                        }
                        PurchaseReceiveDoctNegative PurchaseReceiveDoctNegative = new PurchaseReceiveDoctNegative();
                        // Get receives the whole parsed list in one call, and its returned text
                        // becomes the response Data.
                        string error = PurchaseReceiveDoctNegative.Get(LIST);
                        // Success is decided by Length, not by a blank test. Any non-empty text,
                        // even a single space (Length 1), counts as success and becomes Data. An
                        // empty string gives 接口调用失败. A null return throws NullReferenceException
                        // here, and the inner catch reports that exception's message.
                        if (error.Length > 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = error;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catches both the rethrown parse failure and any exception from Get
                        // or from the Length check.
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
                // Only exceptions raised outside the inner try, such as in the guard, arrive here.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                // The finally block serializes result on every exit from the try, so the 200
                // response always carries a Result body.
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取采购红字入库单返回值：" + res);
            return JsonResult;
        }
        #endregion




        /// <summary>
        /// 接口：创建采购红字入库单
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/PurchaseReceiveDoctNegative/Create")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage CreatePurchaseReceiveDoctNegative([FromBody] object JsonData)
        {
            // Creates negative purchase receipts from a JSON array of LANTAVIAPurchaseReceiveDoc.
            log.Info("接口：api/PurchaseReceiveDoctNegative/Create");
            // The success test in this action is a non-blank check, so the text returned by the
            // data layer is itself the payload.
            log.Info("创建采购红字入库单传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                // A null body, blank text or [] ends with 请传入参数 and no call to the data layer.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {


                    try
                    {
                        List<LANTAVIAPurchaseReceiveDoc> LIST = new List<LANTAVIAPurchaseReceiveDoc>();
                        // A parse failure rethrows. The backend is then never called with an empty list.
                        try
                        {
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        PurchaseReceiveDoctNegative PurchaseReceiveDoctNegative = new PurchaseReceiveDoctNegative();
                        // Despite the variable name, the text returned by
                        // CreatePurchaseReceiveDoctNegative is treated as the result payload, not
                        // as an error.
                        string error = PurchaseReceiveDoctNegative.CreatePurchaseReceiveDoctNegative(LIST);
                        // Non-blank text means success. For blank or null text, Success is false,
                        // Data receives that text and Message is not assigned, so this branch
                        // gives the client no explanation.
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = error;
                        }
                        else
                        {
                            result.Success = false;
                            result.Data = error;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from CreatePurchaseReceiveDoctNegative surface to the client
                        // only as their Message. The full text goes to the error log.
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
                // This is reached only when the guard itself throws, since the inner try catches
                // everything after it.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建采购红字入库单返回值：" + res);
            return JsonResult;
        }




        /// <summary>
        /// 接口：创建采购红字入库单[根据采购订单]
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/CreatePurchaseReceivePO/Create")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage CreatePurchaseReceivePO([FromBody] object JsonData)
        {
            // Shares the element type and data-layer class with PurchaseReceiveDoctNegative/Create
            // but calls CreatePurchaseReceiveDoctPO. The success mapping uses the same non-blank
            // test.
            log.Info("接口：api/CreatePurchaseReceivePO/Create");
            log.Info("创建采购红字入库单[订单]传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                // The guard is identical to the other actions: null, blank or [] returns 请传入参数.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAPurchaseReceiveDoc> LIST = new List<LANTAVIAPurchaseReceiveDoc>();
                        try
                        {
                            // The body must be a JSON array of LANTAVIAPurchaseReceiveDoc. Any
                            // parse failure is rethrown with the fixed JSON message and the data
                            // layer is not called.
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        PurchaseReceiveDoctNegative PurchaseReceiveDoctNegative = new PurchaseReceiveDoctNegative();
                        // If CreatePurchaseReceiveDoctPO returns "X" (any non-blank text), the
                        // client gets Success=true and Data "X". If it returns "", the client gets
                        // Success=false, Data "" and no Message assigned.
                        string error = PurchaseReceiveDoctNegative.CreatePurchaseReceiveDoctPO(LIST);
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = error;
                        }
                        else
                        {
                            result.Success = false;
                            result.Data = error;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from CreatePurchaseReceiveDoctPO ends here, so its Message
                        // is the only failure detail the client sees.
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
                // The serialized Result is the body on every path out of the try.
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建采购红字入库单返回值：" + res);
            return JsonResult;
        }






        /// <summary>
        /// 接口：审核采购红字入库单
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/PurchaseReceiveDoctNegative/Approve")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage ApprovePurchaseReceiveDoctNegative([FromBody] object JsonData)
        {
            // Approve returns a bool rather than text, so this action never fills Data.
            log.Info("接口：api/PurchaseReceiveDoctNegative/Approve");
            log.Info("审核采购红字入库单传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {


                    try
                    {
                        List<LANTAVIAPurchaseReceiveDoc> LIST = new List<LANTAVIAPurchaseReceiveDoc>();
                        try
                        {
                            // The parsed list is passed unchanged to Approve. A body that fails to
                            // parse never reaches Approve.
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        PurchaseReceiveDoctNegative PurchaseReceiveDoctNegative = new PurchaseReceiveDoctNegative();
                        // The variable named error holds Approve's success flag. true maps to
                        // 接口调用成功！ and false maps to the fixed 接口调用失败 message.
                        bool error = PurchaseReceiveDoctNegative.Approve(LIST);
                        if (error)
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
                        // An exception thrown by Approve is reported through its own Message
                        // instead of the fixed failure text.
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
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("审核采购红字入库单返回值：" + res);
            return JsonResult;
        }







        /// <summary>
        /// 接口：删除采购红字入库单
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/PurchaseReceiveDoctNegative/Delete")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage DeletePurchaseReceiveDoctNegative([FromBody] object JsonData)
        {
            // This action reverses the create mapping: an empty return string is the success case
            // here.
            log.Info("接口：api/PurchaseReceiveDoctNegative/Delete");
            log.Info("删除采购红字入库单传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {


                    try
                    {
                        List<LANTAVIAPurchaseReceiveDoc> LIST = new List<LANTAVIAPurchaseReceiveDoc>();
                        try
                        {
                            // Parsing happens before Delete is called, so malformed JSON deletes
                            // nothing.
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        PurchaseReceiveDoctNegative PurchaseReceiveDoctNegative = new PurchaseReceiveDoctNegative();
                        string error = PurchaseReceiveDoctNegative.Delete(LIST);
                        // Delete returns an empty string once the red receipts are deleted (it
                        // throws on failure); other text gives a fixed failure message, and a
                        // null return ends in the catch below.
                        if (error.Length==0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = error;
                        }
                        else
                        {
                            // Any non-empty text, including whitespace, is reported only through
                            // the fixed message. The returned text itself is not passed to the
                            // client.
                            result.Success = false;
                            result.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // A NullReferenceException from a null return and any exception thrown by
                        // Delete both arrive here with their own Message.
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
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除采购红字入库单返回值：" + res);
            return JsonResult;
        }

        #region 获取采购订单
        /// <summary>
        /// 接口：获取采购订单
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/ManufactureOrder/Get")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage GetManufactureOrder([FromBody] object JsonData)
        {
            // Route and region title differ in wording, but this action parses LANTAVIAManufactureOrder
            // and calls ManufactureOrder.GET.
            log.Info("接口：api/ManufactureOrder/Get");
            log.Info("获取采购订单传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAManufactureOrder> LIST = new List<LANTAVIAManufactureOrder>();
                        try
                        {
                            // The body is parsed as LANTAVIAManufactureOrder, the same element
                            // type used by the production order create and delete actions below.
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAManufactureOrder>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        ManufactureOrder ManufactureOrder = new ManufactureOrder();
                        // ManufactureOrder.GET receives the whole list, and its returned text
                        // becomes Data.
                        string error = ManufactureOrder.GET(LIST);
                        // As in GetPurchaseReceiveDoctNegative, Length decides the outcome.
                        // Whitespace counts as success, an empty string fails with 接口调用失败, and
                        // null throws into the inner catch.
                        if (error.Length > 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = error;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The client gets ex.Message here, whether the exception came from
                        // parsing, from GET or from a null return.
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
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取采购订单返回值：" + res);
            return JsonResult;
        }
        #endregion

        /// <summary>
        /// 接口：创建生产订单
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/ManufactureOrder/Create")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage CreateManufactureOrder([FromBody] object JsonData)
        {
            // Uses the same pipeline and entity type as MomOrder/Create and
            // ManufactureOrder/Delete. It differs by calling CreateManufactureOrder and by
            // treating blank text as success.
            log.Info("接口：api/ManufactureOrder/Create");
            log.Info("创建生产订单传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAManufactureOrder> LIST = new List<LANTAVIAManufactureOrder>();
                        try
                        {
                            // A JSON array is required. A single object is rejected as JSON格式不正确！
                            // before any order is created.
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAManufactureOrder>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        ManufactureOrder ManufactureOrder = new ManufactureOrder();
                        string error = ManufactureOrder.CreateManufactureOrder(LIST);
                        // CreateManufactureOrder returns an empty string once the orders are
                        // written (it throws on failure); any other text leaves Message unset.
                        if (string.IsNullOrWhiteSpace(error))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            // On success, Data receives the blank or null text that was returned.
                            result.Data = error;
                        }
                        else
                        {
                            // Non-blank text reaches the client only in Data, with Success=false
                            // and no Message assigned. This is the opposite of CreateMomOrder,
                            // where non-blank text is the success case.
                            result.Success = false;
                            result.Data = error;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown by CreateManufactureOrder surface here through their
                        // Message.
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
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建生产订单返回值：" + res);
            return JsonResult;
        }
        /// <summary>
        /// 接口：创建生产订单
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/MomOrder/Create")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage CreateMomOrder([FromBody] object JsonData)
        {
            // Takes the same LANTAVIAManufactureOrder payload as ManufactureOrder/Create, but routes it
            // to CreateMomOrder instead.
            log.Info("接口：api/MomOrder/Create");
            // This log line uses the same label as ManufactureOrder/Create, so only the route line
            // logged before it tells the two apart in the log.
            log.Info("创建生产订单传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAManufactureOrder> LIST = new List<LANTAVIAManufactureOrder>();
                        try
                        {
                            // The payload shape is identical to ManufactureOrder/Create, so the
                            // same JSON can be sent to either route.
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAManufactureOrder>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        ManufactureOrder ManufactureOrder = new ManufactureOrder();
                        // CreateMomOrder's text is mapped like the other create calls: non-blank
                        // text is success and becomes Data.
                        string error = ManufactureOrder.CreateMomOrder(LIST);
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = error;
                        }
                        else
                        {
                            // Blank or null text gives Success=false, with Data set to that text
                            // and no Message assigned.
                            result.Success = false;
                            result.Data = error;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from CreateMomOrder reach the client only as their Message.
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
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建生产订单返回值：" + res);
            return JsonResult;
        }

        /// <summary>
        /// 接口：删除生产订单
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/ManufactureOrder/Delete")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage DeleteManufactureOrder([FromBody] object JsonData)
        {
            // Deletes using the parsed LANTAVIAManufactureOrder list. Unlike
            // PurchaseReceiveDoctNegative/Delete, the test here is IsNullOrWhiteSpace, so a null
            // or whitespace return also counts as success instead of throwing or failing.
            log.Info("接口：api/ManufactureOrder/Delete");
            log.Info("删除生产订单传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAManufactureOrder> LIST = new List<LANTAVIAManufactureOrder>();
                        try
                        {
                            // A parse failure rethrows before Delete is called, so malformed input
                            // removes nothing.
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAManufactureOrder>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        ManufactureOrder ManufactureOrder = new ManufactureOrder();
                        string error = ManufactureOrder.Delete(LIST);
                        if (string.IsNullOrWhiteSpace(error))
                        {
                            // No Data is set on success, so only the flag and message are
                            // returned.
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            // Any non-blank returned text is dropped and replaced by the fixed
                            // failure message. This action does not log it either; the Debug log
                            // shows only the serialized Result.
                            result.Success = false;
                            result.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from Delete are reported through their Message with
                        // Success=false.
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
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除生产订单返回值：" + res);
            return JsonResult;
        }


        /// <summary>
        /// 接口：创建生产订单备料表
        /// </summary>
        /// <param name="JsonData">参数</param>
        /// <returns></returns>
        [System.Web.Http.Route("api/ManufactureOrderPick/Create")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage CreateManufactureOrderPick([FromBody] object JsonData)
        {
            // Creates material pick lists for production orders from a JSON array of
            // LANTAVIAManufactureOrderPick.
            log.Info("接口：api/ManufactureOrderPick/Create");
            // Uses the same mapping as the other create actions where non-blank text means
            // success: the returned text becomes Data.
            log.Info("创建生产订单备料表传入值：" + JsonData);
            HttpResponseMessage JsonResult = new HttpResponseMessage();
            BrilaTro.Entity.Result result = new BrilaTro.Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString())
                    && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAManufactureOrderPick> LIST = new List<LANTAVIAManufactureOrderPick>();
                        try
                        {
                            // LANTAVIAManufactureOrderPick is used only by this action in this
                            // file. A body that does not match it fails here with the fixed JSON
                            // message.
                            LIST = JsonConvert.DeserializeObject<List<LANTAVIAManufactureOrderPick>>(JsonData.ToString());
                        }
                        catch (Exception a)
                        {
                            log.Error("转换失败：" + a.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        ManufactureOrderPick ManufactureOrderPick = new ManufactureOrderPick();
                        // CreateManufactureOrderPick receives the full list in one call, so any
                        // per-item handling happens inside that method.
                        string error = ManufactureOrderPick.CreateManufactureOrderPick(LIST);
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = error;
                        }
                        else
                        {
                            // Blank or null text gives Success=false, with Data set to that text
                            // and no Message assigned.
                            result.Success = false;
                            result.Data = error;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from CreateManufactureOrderPick reaches the client only as
                        // its Message. The full exception is kept in the error log.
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
                res = JsonConvert.SerializeObject(result);
                JsonResult.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Like every action here, it ends by logging res and returning the HttpResponseMessage
            // whose body was filled in the finally block.
            log.Debug("创建生产订单备料表返回值：" + res);
            return JsonResult;
        }
    }
}
