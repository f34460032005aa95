/*
 * Exposes HTTP POST endpoints that take a JSON array of outsourcing documents, deserialize it into
 * a list of entity objects and pass the whole list to one data-layer method on
 * OutsourcingIssueDoNegative, DeliveryNotice or OutsourcingReceiveDoc. Every action takes the same
 * path: log the raw body, reject a null, blank or exactly "[]" body, deserialize, call the data
 * layer once, turn the returned string into a Result, and serialize that Result as the JSON reply
 * in a finally block. How the returned string maps to success differs by action. Read and create
 * actions treat non-blank text as success and return it in Data, while approve and delete actions
 * treat blank text as success. Each request builds its own Result and data-layer object, so
 * nothing in these actions carries over between calls besides the shared log.
 */
using BrilaTro.DataProject;
using BrilaTro.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;

namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        #region 委外退料
        /// <summary>
        /// 删除委外退料
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/OutsourcingIssueDoNegative/Delete")]
        [HttpPost]
        public HttpResponseMessage DeleteOutsourcingIssueDoNegative([FromBody] object JsonData)
        {
            // The body is bound as an untyped object so its raw text can be logged before any
            // typed parsing, which means rejected and malformed requests still appear in the log.
            log.Info("接口：api/OutsourcingIssueDoNegative/Delete");
            // For a missing body, JsonData?.ToString() gives null, and string concatenation treats
            // that null as empty, so the log line ends right after the label.
            log.Info("删除委外退料传入值：" + (JsonData?.ToString()));
            // A new HttpResponseMessage has status 200 OK and this action never changes it, so
            // every outcome, including rejected input and exceptions, returns 200; the caller must
            // read Success in the JSON body.
            var result = new HttpResponseMessage();
            Result res = new Result();
            // Assigned only in the finally block and read after it for the debug log, so it always
            // holds the exact text that was sent.
            string returnvalue = string.Empty;
            // The inner try below catches every exception thrown after the argument check, so this
            // outer catch is reached only if evaluating the check itself throws.
            try
            {
                // Three rejections: no body, a body whose text is blank, or text exactly equal to
                // "[]". The test works on the body's text, not on a parsed count, so a body such
                // as {} passes here and fails later at deserialization instead.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The empty list is only a placeholder: deserialization either replaces it
                        // or throws before it is used.
                        List<LANTAVIAOutsourcingIssueDoc> icsall = new List<LANTAVIAOutsourcingIssueDoc>();
                        try
                        {
                            // Deserializing into a List needs a JSON array, so a single object
                            // such as {"a":1} throws here instead of becoming a one-element list.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingIssueDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            // The full exception goes to the log, while the client gets only the
                            // fixed format-error text set next.
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            // Rethrowing skips the data-layer call and lands in the catch below,
                            // which copies ex.Message into res.Message again, so the caller sees
                            // the same fixed format-error text.
                            throw new Exception(res.Message);
                        }
                        // A new data-layer object is created for each request, so no instance
                        // state is shared between calls.
                        OutsourcingIssueDoNegative processInstance = new OutsourcingIssueDoNegative();
                        // The whole list goes to Delete in one call; the action does not loop,
                        // count or check entries itself, and anything Delete throws goes to the
                        // catch below.
                        string process = processInstance.Delete(icsall);
                        // For this delete, an empty result from the data layer counts as success,
                        // and any text is reported as failure with that text as the message.
                        if (string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                        }
                        else
                        {
                            res.Success = false;
                            // The data layer's text becomes the reply message word for word; Data
                            // is not set on either branch of this action.
                            res.Message = process;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches data-layer exceptions as well as the rethrown format error; the
                        // log keeps the stack trace while the client sees only ex.Message.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    // Reached for a missing, blank or "[]" body, and the data layer is not called.
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Reached only when the argument check throws, because everything after the check
                // has its own catch.
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // The finally block runs on every path, so the reply always reflects the last
                // state of res and no path returns without a body.
                returnvalue = JsonConvert.SerializeObject(res);
                // With an encoding and media type, StringContent sends the header Content-Type:
                // application/json; charset=utf-8.
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The reply is logged at Debug, a different level from the Info lines written for the
            // request.
            log.Debug("删除委外退料返回值：" + returnvalue);
            return result;
        }
        #endregion   
        /// <summary>
        /// 获取委外到货单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/DeliveryNotice/Get")]
        [HttpPost]
        public HttpResponseMessage GetDeliveryNotice([FromBody] object JsonData)
        {
            // This action follows the same request path as the delete action, but the result
            // mapping is reversed: for a read, non-blank text is the payload and blank text means
            // failure.
            log.Info("接口：api/DeliveryNotice/Get");
            log.Info("获取委外到货单传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The deserialized entities go unchanged to Get; this action reads none of
                        // their fields.
                        List<LANTAVIADeliveryNotice> icsall = new List<LANTAVIADeliveryNotice>();
                        try
                        {
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIADeliveryNotice>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        DeliveryNotice processInstance = new DeliveryNotice();
                        // Get returns its data as one string, which the action does not parse, so
                        // the reply holds it as an escaped JSON string value inside Data, not as
                        // nested JSON.
                        string process = processInstance.Get(icsall);
                        // For example, a result of "X" gives Success true, the fixed success
                        // message and Data "X", while null, "" or spaces fall to the else branch.
                        if (!string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = process;
                        }
                        else
                        {
                            res.Success = false;
                            // On this branch process is null, empty or whitespace, so the failure
                            // reply carries that blank value as its message and the caller gets no
                            // reason text.
                            res.Message = process;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Both data-layer exceptions and the rethrown JSON format error end up
                        // here, and ex.Message becomes the reply message.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    // No data-layer call happens for a missing, blank or "[]" body.
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // The reply is serialized in finally, so the Data string set above is escaped
                // inside the outer JSON.
                returnvalue = JsonConvert.SerializeObject(res);
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取委外到货单返回值：" + returnvalue);
            return result;
        }
        #region 委外到货单
        /// <summary>
        /// 创建委外到货单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/DeliveryNotice/Create")]
        [HttpPost]
        public HttpResponseMessage CreateDeliveryNotice([FromBody] object JsonData)
        {
            // Creation goes through CreatePUArrive, and success is judged like a read: non-blank
            // text means success and is returned to the caller in Data.
            log.Info("接口：api/DeliveryNotice/Create");
            log.Info("创建委外到货单传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIADeliveryNotice> icsall = new List<LANTAVIADeliveryNotice>();
                        try
                        {
                            // A body holding one object rather than an array fails here with the
                            // JSON format message, and nothing is created.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIADeliveryNotice>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        DeliveryNotice processInstance = new DeliveryNotice();
                        // All entries are passed to CreatePUArrive in a single call; the action
                        // does not check how many there are or what they contain.
                        string process = processInstance.CreatePUArrive(icsall);
                        // For example, a return of "X" gives Success true and Data "X", while a
                        // return of "" gives Success false with an empty message.
                        if (!string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = process;
                        }
                        else
                        {
                            res.Success = false;
                            // Message gets the blank result itself, so a failed create reports no
                            // reason text unless the data layer throws.
                            res.Message = process;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from CreatePUArrive is reported only through its message
                        // text; the caller gets no partial result.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // This runs even when an exception was caught above, so a failed create still
                // returns a complete Result body.
                returnvalue = JsonConvert.SerializeObject(res);
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建委外到货单返回值：" + returnvalue);
            return result;
        }
        /// <summary>
        /// 审核委外到货
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/DeliveryNotice/Approve")]
        [HttpPost]
        public HttpResponseMessage ApproveDeliveryNotice([FromBody] object JsonData)
        {
            // Approval uses the opposite mapping from Get and Create: blank text from the data
            // layer is success, and any other text is treated as the error message.
            log.Info("接口：api/DeliveryNotice/Approve");
            log.Info("审核委外到货传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIADeliveryNotice> icsall = new List<LANTAVIADeliveryNotice>();
                        try
                        {
                            // The same list type as the get and create actions is used, so one
                            // JSON shape serves all four delivery-notice routes.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIADeliveryNotice>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        DeliveryNotice processInstance = new DeliveryNotice();
                        // Approve receives the whole list in one call, and its string result alone
                        // decides the reply.
                        string process = processInstance.Approve(icsall);
                        // For example, null, "" or "   " all count as success, while "abc" gives
                        // Success false with Message "abc". Data is not set on either branch.
                        if (string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                        }
                        else
                        {
                            res.Success = false;
                            // The data layer's text is passed through as the failure reason.
                            res.Message = process;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown by Approve is reported with Success false and its
                        // message.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // The Result is serialized whatever path was taken, so the reply always has the
                // same JSON shape.
                returnvalue = JsonConvert.SerializeObject(res);
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("审核委外到货返回值：" + returnvalue);
            return result;
        }
        /// <summary>
        /// 删除委外到货单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/DeliveryNotice/Delete")]
        [HttpPost]
        public HttpResponseMessage DeleteDeliveryNotice([FromBody] object JsonData)
        {
            // Deletion maps its result the same way as approval: blank text means success, and any
            // other text becomes the failure message.
            log.Info("接口：api/DeliveryNotice/Delete");
            log.Info("删除委外到货单传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIADeliveryNotice> icsall = new List<LANTAVIADeliveryNotice>();
                        try
                        {
                            // A body that is not an array of delivery-notice entries is rejected
                            // here before any deletion is tried.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIADeliveryNotice>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        DeliveryNotice processInstance = new DeliveryNotice();
                        // The entire list goes to Delete in one call; whether a failure part-way
                        // leaves some entries deleted depends on the data layer.
                        string process = processInstance.Delete(icsall);
                        // Whitespace-only text counts as success, the same as null or empty text.
                        if (string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                        }
                        else
                        {
                            res.Success = false;
                            // A non-blank result is returned as the message, and Data stays unset.
                            res.Message = process;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // This catch is reached only if evaluating the argument check throws.
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // The reply body is built here, so the debug log below records exactly what was
                // sent.
                returnvalue = JsonConvert.SerializeObject(res);
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除委外到货单返回值：" + returnvalue);
            return result;
        }
        #endregion
        #region 委外采购入库单
        /// <summary>
        /// 获取委外采购入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/OutsourcingReceiveDoc/Get")]
        [HttpPost]
        public HttpResponseMessage GetOutsourcingReceiveDoc([FromBody] object JsonData)
        {
            // This read follows GetDeliveryNotice, except that a blank result is reported with a
            // fixed failure text instead of the blank value.
            log.Info("接口：api/OutsourcingReceiveDoc/Get");
            log.Info("获取委外采购入库单传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAOutsourcingReceiveDoc> icsall = new List<LANTAVIAOutsourcingReceiveDoc>();
                        try
                        {
                            // The list type here is the receive-document entity, not the
                            // delivery-notice entity, so request shapes differ between the two
                            // groups of routes.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        OutsourcingReceiveDoc processInstance = new OutsourcingReceiveDoc();
                        // As with the other read, the returned string is not parsed and is placed
                        // in Data as text.
                        string process = processInstance.Get(icsall);
                        // Non-blank text is success; null, empty or whitespace text leads to the
                        // fixed failure message below.
                        if (!string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = process;
                        }
                        else
                        {
                            res.Success = false;
                            // The caller gets a fixed failure message; the blank result itself is
                            // not copied into Message or Data.
                            res.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Data-layer exceptions and the rethrown format error both reach the
                        // client only as ex.Message.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // Serialization in finally means the reply is built even after a caught exception.
                returnvalue = JsonConvert.SerializeObject(res);
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取委外采购入库单返回值：" + returnvalue);
            return result;
        }
        /// <summary>
        /// 委外采购入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/OutsourcingReceiveDocPOArrive/Create")]
        [HttpPost]
        public HttpResponseMessage CreateOutsourcingReceiveDoc([FromBody] object JsonData)
        {
            // This route calls CreateOutsourcingReceiveDocByPOArrive, while the next action on
            // OutsourcingReceiveDoc/Create calls CreateOutsourcingReceiveDocByPO, so the route a
            // client uses decides which creation method runs.
            log.Info("接口：api/OutsourcingReceiveDocPOArrive/Create");
            log.Info("创建委外采购入库单（委外到货）传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAOutsourcingReceiveDoc> icsall = new List<LANTAVIAOutsourcingReceiveDoc>();
                        try
                        {
                            // All four creation routes share this entity type, so the same JSON
                            // array can be sent to any of them; only the data-layer method
                            // differs.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        OutsourcingReceiveDoc processInstance = new OutsourcingReceiveDoc();
                        // The whole list goes to the creation method in one call.
                        string process = processInstance.CreateOutsourcingReceiveDocByPOArrive(icsall);
                        // Non-blank text is success and is returned in Data, as in the
                        // delivery-notice create action.
                        if (!string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = process;
                        }
                        else
                        {
                            res.Success = false;
                            // On failure the blank result goes into Data instead of Message, and
                            // Message is not set on this branch, so the reply gives no reason text
                            // from this action.
                            res.Data = process;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A creation exception puts its message in Message; Data is not set on
                        // this path.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // The reply is serialized the same way on success and failure, so the caller tells
                // them apart only by Success.
                returnvalue = JsonConvert.SerializeObject(res);
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建委外采购入库单返回值：" + returnvalue);
            return result;
        }
        /// <summary>
        /// 委外采购入库单(委外订单)
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/OutsourcingReceiveDoc/Create")]
        [HttpPost]
        public HttpResponseMessage CreateOutsourcingReceiveDocPO([FromBody] object JsonData)
        {
            // This route creates through CreateOutsourcingReceiveDocByPO; apart from that call it
            // behaves the same as the POArrive route above.
            log.Info("接口：api/OutsourcingReceiveDoc/Create");
            log.Info("创建委外采购入(委外订单)传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAOutsourcingReceiveDoc> icsall = new List<LANTAVIAOutsourcingReceiveDoc>();
                        try
                        {
                            // A malformed or non-array body is rejected with the format message,
                            // and no creation method runs.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        OutsourcingReceiveDoc processInstance = new OutsourcingReceiveDoc();
                        // The list goes unchanged to the ByPO creation method.
                        string process = processInstance.CreateOutsourcingReceiveDocByPO(icsall);
                        // For example, a return of "X" gives Success true and Data "X", while ""
                        // gives Success false with Data "" and no message set here.
                        if (!string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = process;
                        }
                        else
                        {
                            res.Success = false;
                            // As in the POArrive action, the failure branch writes Data, not
                            // Message.
                            res.Data = process;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from ByPO are reported with their message text.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // The finally block makes the serialized Result the only reply, whichever path was
                // taken.
                returnvalue = JsonConvert.SerializeObject(res);
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建委外采购入(委外到货单)返回值：" + returnvalue);
            return result;
        }

        /// <summary>
        /// Creates receive documents through CreateOutsourcingReceiveDocByPOT, using the same
        /// request checks and result mapping as the other creation routes: non-blank text is
        /// success and goes in Data, and blank text gives Success false with that value in Data.
        /// </summary>
        [Route("api/CreateOutsourcingReceiveDocPOT/Create")]
        [HttpPost]
        public HttpResponseMessage CreateOutsourcingReceiveDocPOT([FromBody] object JsonData)
        {
            log.Info("接口：api/CreateOutsourcingReceiveDocPOT/Create");
            log.Info("创建委外采购入(委外订单)传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAOutsourcingReceiveDoc> icsall = new List<LANTAVIAOutsourcingReceiveDoc>();
                        try
                        {
                            // The same receive-document entity list is used as in the other
                            // creation routes.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        OutsourcingReceiveDoc processInstance = new OutsourcingReceiveDoc();
                        // Only the data-layer method called here differs from the neighbouring
                        // creation actions.
                        string process = processInstance.CreateOutsourcingReceiveDocByPOT(icsall);
                        // Whitespace-only text counts as failure here, the same as null or empty
                        // text.
                        if (!string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = process;
                        }
                        else
                        {
                            res.Success = false;
                            // Message is left unset on this failure branch, as in the other
                            // creation actions.
                            res.Data = process;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A thrown exception is the only way this action reports a reason for
                        // failure.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // The reply is built here for every outcome.
                returnvalue = JsonConvert.SerializeObject(res);
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建委外采购入(委外到货单)返回值：" + returnvalue);
            return result;
        }

        /// <summary>
        /// Creates receive documents through CreateOutsourcingReceiveDocByPOTnew, a separate route
        /// from the POT action above, with the same checks and the same mapping from the returned
        /// text to Success and Data.
        /// </summary>
        [Route("api/CreateOutsourcingReceiveDocPOTnew/Create")]
        [HttpPost]
        public HttpResponseMessage CreateOutsourcingReceiveDocPOTnew([FromBody] object JsonData)
        {
            log.Info("接口：api/CreateOutsourcingReceiveDocPOTnew/Create");
            log.Info("创建委外采购入(委外订单)传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAOutsourcingReceiveDoc> icsall = new List<LANTAVIAOutsourcingReceiveDoc>();
                        try
                        {
                            // Deserialization and its error handling are the same as in the POT
                            // action.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        OutsourcingReceiveDoc processInstance = new OutsourcingReceiveDoc();
                        // The only line that differs from the POT action is this call, so the two
                        // routes differ only in how the data layer creates the documents.
                        string process = processInstance.CreateOutsourcingReceiveDocByPOTnew(icsall);
                        // A non-blank return is success and is passed back in Data.
                        if (!string.IsNullOrWhiteSpace(process))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = process;
                        }
                        else
                        {
                            res.Success = false;
                            // The failure branch writes the blank result to Data and leaves
                            // Message unset.
                            res.Data = process;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from ByPOTnew reach the client only as their message.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // The reply is serialized here on every path.
                returnvalue = JsonConvert.SerializeObject(res);
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建委外采购入(委外到货单)返回值：" + returnvalue);
            return result;
        }

        /// <summary>
        /// 审核委外采购入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/OutsourcingReceiveDoc/Approve")]
        [HttpPost]
        public HttpResponseMessage ApproveOutsourcingReceiveDoc([FromBody] object JsonData)
        {
            // Approval of receive documents tests process.Length instead of IsNullOrWhiteSpace, so
            // it judges success more strictly than the other approve and delete actions.
            log.Info("接口：api/OutsourcingReceiveDoc/Approve");
            log.Info("审核委外采购入库单传入值：" + (JsonData?.ToString()));
            var result = new HttpResponseMessage();
            Result res = new Result();
            string returnvalue = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAOutsourcingReceiveDoc> icsall = new List<LANTAVIAOutsourcingReceiveDoc>();
                        try
                        {
                            // A body that is not an array of receive-document entries ends here
                            // with the format message, and nothing is approved.
                            icsall = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        OutsourcingReceiveDoc processInstance = new OutsourcingReceiveDoc();
                        // All entries are passed to Approve in a single call.
                        string process = processInstance.Approve(icsall);
                        // Approve returns empty text once every entry is approved (a failure
                        // throws), so a zero-length result is success. If Approve returns null,
                        // reading Length throws, and the inner catch reports that exception's
                        // message.
                        if (process.Length == 0)
                        {
                            // For example, "" gives Success true, while "   " counts as failure
                            // here even though ApproveDeliveryNotice would treat the same text as
                            // success.
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            // On success Data is set to the empty string returned by Approve.
                            res.Data = process;
                        }
                        else
                        {
                            // Unlike ApproveDeliveryNotice, the text returned by the data layer is
                            // neither logged nor placed in the reply.
                            res.Success = false;
                            // Any returned text is reported with a fixed failure message, not the
                            // data layer's text.
                            res.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // A null result, which makes the Length test throw, is reported through
                        // this catch along with real data-layer exceptions.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }
                }
                else
                {
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                returnvalue = JsonConvert.SerializeObject(res);
                // The reply keeps the same JSON shape as every other action in this controller.
                result.Content = new StringContent(returnvalue, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The logged reply is the same text sent to the client, because both come from
            // returnvalue.
            log.Debug("审核委外采购入库单返回值：" + returnvalue);
            return result;
        }
        #endregion
    }
}
