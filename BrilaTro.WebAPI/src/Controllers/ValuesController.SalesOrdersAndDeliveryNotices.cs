/*
 * Exposes POST endpoints for sales orders, sales delivery notices, sales returns and one-step
 * transfer documents. Each endpoint is a thin wrapper that turns a JSON array body into a typed
 * list and passes it to one business class from BrilaTro.DataProject. Every action follows the
 * same path: log the route and body, reject a null, blank or "[]" body, deserialize the text with
 * Json.NET into List<T>, call one business method that returns a string, and map that string onto
 * a Result with Success, Message and Data. The returned string is read in two opposite ways. For
 * create and get calls a non-blank value is the payload and means success; for approve and delete
 * calls a blank value means success and any other text is the error message. Parse and business
 * failures become Success = false with a message, and the Result is written as UTF-8 JSON on a
 * response left at the default 200 OK status, so callers have to check Success rather than the
 * HTTP status.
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
        /// <summary>
        /// 销售订单创建
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesOrder/Create")]
        public HttpResponseMessage CreateSalesOrder([FromBody] object JsonData)
        {
            // Every sales action in this class repeats this same sequence. A change to validation,
            // error mapping or the response format therefore has to be copied into each action.
            // The copies differ only in the model type, the business class and method, the log
            // wording, and which way the returned string is read.
            log.Info("接口：api/SalesOrder/Create");
            // JsonData?.ToString() keeps this log line from throwing when no body was bound. The
            // null case itself is rejected by the guard further down, so the missing body is still
            // logged first.
            log.Info("创建销售订单传入值：" + JsonData?.ToString());
            // The response is created with the default constructor and its status is never
            // changed, so every outcome, including errors, goes back as 200 OK. Only the Content
            // set in the finally block tells outcomes apart.
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            // result is filled in by whichever branch runs. The last assignment before the finally
            // block decides what the caller receives.
            Result result = new Result();
            // strReturn is declared outside the try so that the text serialized in finally is
            // still in scope for the Debug log after it.
            string strReturn = string.Empty;
            try
            {
                // The guard rejects three shapes: no bound body (null), a body whose text is empty
                // or whitespace, and a body whose text is exactly "[]". A rejected body never
                // reaches deserialization or the business call.
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    
                    try
                    {
                        // The empty list is only a starting value. It is replaced by the
                        // deserialized list, and if conversion fails the throw below leaves the
                        // block before the list is used.
                        List<LANTAVIASalesOrder> model = new List<LANTAVIASalesOrder>();
                        try
                        {
                            // Json.NET has to read the body as an array here. A single object such
                            // as {} instead of [{}], or items whose values cannot convert to the
                            // LANTAVIASalesOrder property types, makes this call throw and land in
                            // the catch below.
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesOrder>>(JsonData.ToString());
                            
                        }
                        catch (Exception ex)
                        {
                            // The full exception, including its stack trace, goes to the Error
                            // log, while the caller only ever sees the fixed format message.
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // Rethrowing skips the business call. The new exception is caught by
                            // the catch that closes the enclosing try, which logs it a second time
                            // as a backend failure and copies the same fixed text into
                            // result.Message. The values set just above are therefore overwritten
                            // with equal ones.
                            throw new Exception(result.Message);
                        }
                        // A new SalesOrder business object is created for each request, so nothing
                        // is carried from one call to the next.
                        SalesOrder API = new SalesOrder();
                        // CerateSalesOrder returns a string whose non-blank value is taken as the
                        // created sales code. Any exception it throws is reported by the catch
                        // below with that exception's own message.
                        string SalesCode = API.CerateSalesOrder(model);
                        // The test reads the return this way: a return of "SO001" yields Success =
                        // true with Data = "SO001", while "" or "  " yields Success = false.
                        if (!string.IsNullOrWhiteSpace(SalesCode))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            // The code is stored in Data as a string, so it appears in the
                            // response JSON as a quoted string value.
                            result.Data = SalesCode;
                        }
                        else
                        {
                            result.Success = false;
                            // On a blank return the failure Message is that same blank or null
                            // string. The caller then gets Success = false without any explanatory
                            // text.
                            result.Message = SalesCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch handles both the rethrown conversion error and any exception
                        // from the business call. ex.Message becomes the caller-facing Message,
                        // and the full exception text goes to the log.
                        log.Error("调用后台失败：" + ex.ToString());
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    // A missing, blank or "[]" body is answered with this fixed prompt and Success
                    // = false. Data is never set on this path.
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Exceptions from inside the inner try never reach this catch, because the inner
                // catch handles all of them. This catch only sees failures thrown by the guard
                // expression itself or by code inside the inner catch or the else branch.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            { //执行没有异常捕获的方法  
                // Serialization runs in finally so that every branch above, the catch paths
                // included, produces its response body from the same result object.
                strReturn = JsonConvert.SerializeObject(result);
                // With this encoding and media type, StringContent sets Content-Type to
                // application/json with a utf-8 charset, and the Chinese message texts are sent as
                // UTF-8 bytes.
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The Debug log records exactly the JSON text that was placed in the response.
            log.Debug("创建销售订单返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 销售订单创建
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesOrderNew/Create")]
        public HttpResponseMessage CreateSalesOrderNew([FromBody] object JsonData)
        {
            // This route works like api/SalesOrder/Create but uses the LANTAVIASalesOrdernew model and
            // the CerateSalesOrdernew business call. The success rule is the same: a non-blank
            // code means the order was created.
            log.Info("接口：api/SalesOrderNew/Create");
            // As in the other actions, the body is logged before validation, so rejected and
            // malformed requests are also recorded.
            log.Info("创建销售订单传入值：" + JsonData?.ToString());
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            Result result = new Result();
            string strReturn = string.Empty;
            try
            {
                // This is the same three-way guard as in CreateSalesOrder. A rejected body skips
                // deserialization and returns the parameter prompt.
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIASalesOrdernew> model = new List<LANTAVIASalesOrdernew>();
                        try
                        {
                            // The array items must match the properties of LANTAVIASalesOrdernew,
                            // not those of LANTAVIASalesOrder, for conversion to succeed.
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesOrdernew>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // The rethrow is caught by the catch that closes this inner block. A
                            // format error is therefore reported with the same fixed text, and
                            // CerateSalesOrdernew is not called.
                            throw new Exception(result.Message);
                        }
                        SalesOrder API = new SalesOrder();
                        // CerateSalesOrdernew lives on the same SalesOrder business class as the
                        // original create call. Only the element type of the list differs.
                        string SalesCode = API.CerateSalesOrdernew(model);
                        if (!string.IsNullOrWhiteSpace(SalesCode))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = SalesCode;
                        }
                        else
                        {
                            result.Success = false;
                            // As in CreateSalesOrder, a blank return leaves Message blank, so no
                            // reason text reaches the caller.
                            result.Message = SalesCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from CerateSalesOrdernew and the rethrown format error both
                        // end here and are mapped to Success = false with ex.Message.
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
                // Only failures outside the inner try reach this handler. The response is still
                // produced by the finally block below.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            { //执行没有异常捕获的方法  
                // The finally block serializes result regardless of which branch ran, so the
                // response shape is the same for success and every kind of failure.
                strReturn = JsonConvert.SerializeObject(result);
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建销售订单返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 销售订单审核
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesOrder/Approve")]
        public HttpResponseMessage ApproveSalesOrder([FromBody] object JsonData)
        {
            // Approve uses the same LANTAVIASalesOrder list shape as create, so a caller can post the
            // same array layout to both routes.
            log.Info("接口：api/SalesOrder/Approve");
            // The body is logged before the guard, so empty or malformed approval requests still
            // appear in the Info log.
            log.Info("审核销售订单传入值：" + JsonData?.ToString());
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            Result result = new Result();
            string strReturn = string.Empty;
            try
            {
                // The guard is identical to the create routes, and approval of an empty list is
                // refused before SalesOrder is created.
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIASalesOrder> model = new List<LANTAVIASalesOrder>();
                        try
                        {
                            // Conversion uses the same LANTAVIASalesOrder type as create and
                            // delete. Any body that parses for one of these three routes parses
                            // for the others.
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesOrder>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        SalesOrder API = new SalesOrder();
                        // Approve inverts the return convention of the create routes. An empty or
                        // whitespace string means approval succeeded, and any other text is an
                        // error description that is passed to the caller as Message. For example,
                        // "" gives Success = true, while a returned reason such as "already
                        // approved" gives Success = false with that text.
                        string SalesCode = API.Approve(model);
                        if (string.IsNullOrWhiteSpace(SalesCode))
                        {
                            // No Data is assigned on success, so the serialized Result only
                            // signals the outcome and carries no payload from Approve.
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            // Here the non-blank string is the error message itself, unlike the
                            // create routes, where a failure carries a blank message.
                            result.Success = false;
                            result.Message = SalesCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from Approve are reported the same way as a returned error
                        // text: Success = false with the message in Message.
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
            { //执行没有异常捕获的方法  
                // The result is serialized in finally, so a thrown exception and a returned error
                // text produce the same response shape.
                strReturn = JsonConvert.SerializeObject(result);
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("审核销售订单返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 销售订单删除
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesOrder/Delete")]
        public HttpResponseMessage DeleteSalesOrder([FromBody] object JsonData)
        {
            // This action deletes sales orders posted as a LANTAVIASalesOrder array. It follows
            // the approve convention, where a blank return from SalesOrder.Delete means success
            // and anything else is the reason for failure.
            log.Info("接口：api/SalesOrder/Delete");
            log.Info("删除销售订单传入值：" + JsonData?.ToString());
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            Result result = new Result();
            string strReturn = string.Empty;
            try
            {
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIASalesOrder> model = new List<LANTAVIASalesOrder>();
                        try
                        {
                            // A body that is not an array of LANTAVIASalesOrder fails here, and
                            // the delete is not attempted.
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesOrder>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        SalesOrder API = new SalesOrder();
                        // Delete receives the whole deserialized list in one call. Any per-item
                        // handling is left to the business class.
                        string SalesCode = API.Delete(model);
                        // A blank return, for example "", marks the delete as successful. Any
                        // non-blank text is treated as an error.
                        if (string.IsNullOrWhiteSpace(SalesCode))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            // The text returned by Delete is forwarded unchanged as Message, and
                            // Data stays unset.
                            result.Success = false;
                            result.Message = SalesCode;
                        }
                    }
                    catch (Exception ex)
                    {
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
                // As in the other actions, this handler only covers failures outside the inner
                // try. Its message replaces whatever result held.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            { //执行没有异常捕获的方法  
                strReturn = JsonConvert.SerializeObject(result);
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除销售订单返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 销售发货查询
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesDeliveryNotice/Get")]
        public HttpResponseMessage GetSalesDeliveryNotice([FromBody] object JsonData)
        {
            // The lookup takes its filter as a list of LANTAVIASalesDeliveryNotice, the same type used
            // to create a delivery notice, and posts it rather than using GET.
            log.Info("接口：api/SalesDeliveryNotice/Get");
            // The filter body is logged before validation, so lookups with a missing or empty
            // filter are still recorded.
            log.Info("获取销售发货传入值：" + JsonData?.ToString());
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            Result result = new Result();
            string strReturn = string.Empty;
            try
            {
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIASalesDeliveryNotice> model = new List<LANTAVIASalesDeliveryNotice>();
                        try
                        {
                            // The filter must deserialize as a list of
                            // LANTAVIASalesDeliveryNotice. A filter sent as a single JSON object
                            // rather than an array is refused with the format message.
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesDeliveryNotice>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        SalesDeliveryNotice API = new SalesDeliveryNotice();
                        // Get returns the lookup result as one string, which is placed in Data
                        // unchanged. Because Data receives a string, the response JSON carries it
                        // as a quoted string, so a caller has to parse that string again to get at
                        // its contents.
                        string strData = API.Get(model);
                        if (!string.IsNullOrWhiteSpace(strData))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            // Success depends only on the returned text being non-blank. The
                            // content of the string is not inspected here.
                            result.Data = strData;
                        }
                        else
                        {
                            result.Success = false;
                            // A blank lookup result is reported as Success = false with a blank
                            // Message, the same way a failed create is reported.
                            result.Message = strData;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the lookup are reported with their own message text, and
                        // Data stays unset.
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
            { //执行没有异常捕获的方法  
                // The lookup result travels to the caller only through this serialization of
                // result.
                strReturn = JsonConvert.SerializeObject(result);
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取销售发货返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 销售发货创建
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesDeliveryNotice/Create")]
        public HttpResponseMessage CreateSalesDeliveryNotice([FromBody] object JsonData)
        {
            // This action creates delivery notices from a LANTAVIASalesDeliveryNotice array
            // through SalesDeliveryNotice.CerateSalesDeliveryNotice. A non-blank return is read as
            // the new code and placed in Data.
            log.Info("接口：api/SalesDeliveryNotice/Create");
            log.Info("创建销售发货传入值：" + JsonData?.ToString());
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            Result result = new Result();
            string strReturn = string.Empty;
            try
            {
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    
                    try
                    {
                        List<LANTAVIASalesDeliveryNotice> model = new List<LANTAVIASalesDeliveryNotice>();
                        try
                        {
                            // The same element type is accepted by the get, approve and delete
                            // delivery-notice routes, so one array layout serves all four.
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesDeliveryNotice>>(JsonData.ToString());
                            
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        SalesDeliveryNotice API = new SalesDeliveryNotice();
                        // The returned code is the only success signal. A blank or whitespace
                        // return is reported as failure even if no exception was thrown.
                        string SalesCode = API.CerateSalesDeliveryNotice(model);
                        if (!string.IsNullOrWhiteSpace(SalesCode))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = SalesCode;
                        }
                        else
                        {
                            result.Success = false;
                            // A blank return becomes the failure Message as is, so this path
                            // carries no reason text.
                            result.Message = SalesCode;
                        }
                    }
                    catch (Exception ex)
                    {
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
            { //执行没有异常捕获的方法  
                // Serialization in finally means the caller receives a JSON Result even when
                // CerateSalesDeliveryNotice throws.
                strReturn = JsonConvert.SerializeObject(result);
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建销售发货返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 销售发货审核
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesDeliveryNotice/Approve")]
        public HttpResponseMessage ApproveSalesDeliveryNotice([FromBody] object JsonData)
        {
            // This action approves delivery notices. SalesDeliveryNotice.Approve follows the
            // blank-means-success convention of the sales order approve route rather than that of
            // the delivery create route.
            log.Info("接口：api/SalesDeliveryNotice/Approve");
            log.Info("审核销售发货传入值：" + JsonData?.ToString());
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            Result result = new Result();
            string strReturn = string.Empty;
            try
            {
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIASalesDeliveryNotice> model = new List<LANTAVIASalesDeliveryNotice>();
                        try
                        {
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesDeliveryNotice>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        SalesDeliveryNotice API = new SalesDeliveryNotice();
                        // Approve receives the full posted list, and its string return describes
                        // the whole batch.
                        string SalesCode = API.Approve(model);
                        // "" or whitespace means success. Any other text, for example a returned
                        // reason, is treated as failure and shown to the caller.
                        if (string.IsNullOrWhiteSpace(SalesCode))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            // The returned reason is forwarded unchanged, so its wording comes
                            // entirely from the business class.
                            result.Message = SalesCode;
                        }
                    }
                    catch (Exception ex)
                    {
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
            { //执行没有异常捕获的方法  
                strReturn = JsonConvert.SerializeObject(result);
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("审核销售发货返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 销售发货删除
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesDeliveryNotice/Delete")]
        public HttpResponseMessage DeleteSalesDeliveryNotice([FromBody] object JsonData)
        {
            // This action deletes delivery notices. Like the other delete and approve routes, it
            // treats a blank return as success and forwards any other text as the error.
            log.Info("接口：api/SalesDeliveryNotice/Delete");
            log.Info("删除销售发货传入值：" + JsonData?.ToString());
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            Result result = new Result();
            string strReturn = string.Empty;
            try
            {
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIASalesDeliveryNotice> model = new List<LANTAVIASalesDeliveryNotice>();
                        try
                        {
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesDeliveryNotice>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        SalesDeliveryNotice API = new SalesDeliveryNotice();
                        // The whole deserialized list is passed to SalesDeliveryNotice.Delete in
                        // one call.
                        string SalesCode = API.Delete(model);
                        if (string.IsNullOrWhiteSpace(SalesCode))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            // The error text from Delete becomes Message unchanged, and Data is
                            // left unset.
                            result.Message = SalesCode;
                        }
                    }
                    catch (Exception ex)
                    {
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
            { //执行没有异常捕获的方法  
                // The finally block guarantees a serialized Result whether Delete returned
                // normally or threw.
                strReturn = JsonConvert.SerializeObject(result);
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除销售发货返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 销售退货查询
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesReturnBack/Get")]
        public HttpResponseMessage GetSalesReturnBack([FromBody] object JsonData)
        {
            // This action looks up sales returns. It follows the get pattern, where the business
            // class returns the data as a string that is put into Data when non-blank.
            log.Info("接口：api/SalesReturnBack/Get");
            log.Info("获取销售退货传入值：" + JsonData?.ToString());
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            Result result = new Result();
            string strReturn = string.Empty;
            try
            {
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIASalesReturnBack> model = new List<LANTAVIASalesReturnBack>();
                        try
                        {
                            // The filter must be an array of LANTAVIASalesReturnBack items, and
                            // anything else is refused with the format message.
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesReturnBack>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        SalesReturnBack API = new SalesReturnBack();
                        // SalesReturnBack.Get returns its result as a single string, which is
                        // forwarded without parsing.
                        string strData = API.Get(model);
                        if (!string.IsNullOrWhiteSpace(strData))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = strData;
                        }
                        else
                        {
                            result.Success = false;
                            // A blank result is reported as Success = false with a blank Message,
                            // so an empty lookup looks the same as other blank returns.
                            result.Message = strData;
                        }
                    }
                    catch (Exception ex)
                    {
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
            { //执行没有异常捕获的方法  
                strReturn = JsonConvert.SerializeObject(result);
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取销售退货返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 销售发货创建
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/CreateSalesDeliveryNoticeout/Create")]
        public HttpResponseMessage CreateSalesDeliveryNoticeout([FromBody] object JsonData)
        {
            // This route uses the LANTAVIASalesDeliveryNoticeout model but is handled by the
            // SalesDeliveryNotice business class through CerateSalesDeliveryNoticeout.
            log.Info("接口：api/CreateSalesDeliveryNoticeout/Create");
            // The raw body is logged before any check, as in the other create routes.
            log.Info("创建销售退货传入值：" + JsonData?.ToString());
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();
            Result result = new Result();
            string strReturn = string.Empty;
            try
            {
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    
                    try
                    {
                        List<LANTAVIASalesDeliveryNoticeout> model = new List<LANTAVIASalesDeliveryNoticeout>();
                        try
                        {
                            // Items must fit LANTAVIASalesDeliveryNoticeout. The same JSON posted
                            // to api/SalesDeliveryNotice/Create is parsed into a different type,
                            // so the accepted fields can differ between the two routes.
                            model = JsonConvert.DeserializeObject<List<LANTAVIASalesDeliveryNoticeout>>(JsonData.ToString());
                            
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }
                        SalesDeliveryNotice API = new SalesDeliveryNotice();
                        // A non-blank return from CerateSalesDeliveryNoticeout is read as the
                        // created code and returned in Data. A blank return is reported as failure
                        // with a blank Message.
                        string SalesCode = API.CerateSalesDeliveryNoticeout(model);
                        if (!string.IsNullOrWhiteSpace(SalesCode))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = SalesCode;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = SalesCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from CerateSalesDeliveryNoticeout and the rethrown format
                        // error are both reported here with their message text.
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
            { //执行没有异常捕获的方法  
                strReturn = JsonConvert.SerializeObject(result);
                httpResponseMessage.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建销售发货返回值：" + strReturn);
            return httpResponseMessage;
        }

        /// <summary>
        /// 审核调拨单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/OneStepTransferDocIn/Approve")]
        public HttpResponseMessage TransferDoc([FromBody] object JsonData)
        {
            // This action approves transfer documents by passing the posted list to
            // TransferDoc.ConfirmTrans. It has no finally block: the response is serialized and
            // returned separately at the end of the try and in the outer catch. In this action
            // result is the HTTP response and model is the Result payload, the reverse of the
            // names used in the sales actions.
            log.Info("接口：api/OneStepTransferDocIn/Approve");
            HttpResponseMessage result = new HttpResponseMessage();
            Result model = new Result();
            string strReturn = string.Empty;
            try
            {
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // The body is logged only after it passes the guard, so a null, blank or "[]"
                    // body is never written to the Info log by this action.
                    log.Info("\r\n 审核调拨单 JSON数据：" + (JsonData?.ToString()) + "\r\n");
                    try
                    {
                        List<LANTAVIATransferDoc> lpar = new List<LANTAVIATransferDoc>();
                        try
                        {
                            // The approve route expects a JSON array of LANTAVIATransferDoc items.
                            lpar = JsonConvert.DeserializeObject<List<LANTAVIATransferDoc>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            model.Success = false;
                            model.Message = "JSON格式不正确！";
                            // The rethrown exception skips ConfirmTrans and is caught by the inner
                            // catch below, which sets the same fixed message again.
                            throw new Exception(model.Message);
                        }
                        // A new TransferDoc is created per request, the same as the business
                        // objects in the sales actions.
                        TransferDoc API = new TransferDoc();
                        // ConfirmTrans receives the whole list, and its string return is treated
                        // as the payload when it has any characters.
                        string strData = API.ConfirmTrans(lpar);
                        // This test uses Length rather than IsNullOrWhiteSpace, so a
                        // whitespace-only return such as " " counts as success here, unlike the
                        // other routes.
                        if (strData.Length > 0)
                        {
                            model.Success = true;
                            model.Message = "接口调用成功！";
                            model.Data = strData;
                        }
                        else
                        {
                            model.Success = false;
                            // On failure a fixed message is used instead of the returned text,
                            // since the returned string has no characters to show.
                            model.Message = "接口调用失败";
                        }

                    }
                    catch (Exception ex)
                    {
                        // Format errors and exceptions from ConfirmTrans both end here, and the
                        // message text of the exception is returned.
                        log.Error("调用后台失败：" + ex.ToString());
                        model.Success = false;
                        model.Message = ex.Message;
                    }

                }
                else
                {
                    model.Success = false;
                    model.Message = "请传入参数";
                }
                // Serialization happens inside the try, after the inner catch or the else branch
                // has set model, so these lines cover every path that does not throw out of the
                // try.
                strReturn = JsonConvert.SerializeObject(model);
                result.Content = new StringContent(strReturn.ToString(), System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strReturn);
                // Returning inside the try means the outer catch builds its own response only when
                // something in this try, including the serialization just above, throws.
                return result;
            }
            catch (Exception ex)
            {
                // The outer catch overwrites Success and Message on the same model object,
                // serializes it again, and returns a fresh body on the same response.
                log.Error("参数检验失败：" + ex.ToString());
                model.Success = false;
                model.Message = ex.Message;
                strReturn = JsonConvert.SerializeObject(model);
                result.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strReturn);
                return result;
            }
        }

        /// <summary>
        /// 生成调拨单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/OneStepTransferDocIn/Create")]
        public HttpResponseMessage TransferDocIn([FromBody] object JsonData)
        {
            // The create route takes LANTAVIATransfer items and hands them to ConfirmTransIN on the
            // same TransferDoc business class as approval.
            log.Info("接口：api/OneStepTransferDocIn/Create");
            // The same naming applies as in TransferDoc: result is the HTTP response and model is
            // the Result payload.
            HttpResponseMessage result = new HttpResponseMessage();
            Result model = new Result();
            string strReturn = string.Empty;
            try
            {
                if (null != JsonData && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // As in the approve route, the body is logged only after passing the guard, so
                    // rejected requests leave no Info record of their input.
                    log.Info("\r\n 生成调拨单 JSON数据：" + (JsonData?.ToString()) + "\r\n");
                    try
                    {
                        List<LANTAVIATransfer> lpar = new List<LANTAVIATransfer>();
                        try
                        {
                            // Items must deserialize as LANTAVIATransfer, which is a different
                            // type from the LANTAVIATransferDoc accepted by the approve route.
                            lpar = JsonConvert.DeserializeObject<List<LANTAVIATransfer>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            model.Success = false;
                            model.Message = "JSON格式不正确！";
                            // The rethrow hands the fixed format message to the inner catch below
                            // and skips ConfirmTransIN.
                            throw new Exception(model.Message);
                        }
                        TransferDoc API = new TransferDoc();
                        // ConfirmTransIN is called on a new TransferDoc object with the whole
                        // deserialized list.
                        string strData = API.ConfirmTransIN(lpar);
                        // Unlike the approve route, a whitespace-only return counts as failure
                        // here, because IsNullOrWhiteSpace is used instead of a Length check.
                        if (!string.IsNullOrWhiteSpace(strData))
                        {
                            model.Success = true;
                            model.Message = "接口调用成功！";
                            model.Data = strData;
                        }
                        else
                        {
                            model.Success = false;
                            model.Message = "接口调用失败！";
                            // On failure the returned string is still copied into Data alongside
                            // the fixed failure message, so Data holds the blank value as
                            // returned.
                            model.Data = strData;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from ConfirmTransIN are mapped to Success = false with their
                        // message, and any Data set earlier stays unset on this path.
                        log.Error("调用后台失败：" + ex.ToString());
                        model.Success = false;
                        model.Message = ex.Message;
                    }

                }
                else
                {
                    model.Success = false;
                    model.Message = "请传入参数";
                }
                // As in TransferDoc, the response is serialized inside the try once model holds
                // its final values for this request.
                strReturn = JsonConvert.SerializeObject(model);
                result.Content = new StringContent(strReturn.ToString(), System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strReturn);
                return result;
            }
            catch (Exception ex)
            {
                // This handler rebuilds the response from model, so a failure during the
                // serialization above is still answered with a JSON Result carrying the exception
                // message.
                log.Error("参数检验失败：" + ex.ToString());
                model.Success = false;
                model.Message = ex.Message;
                strReturn = JsonConvert.SerializeObject(model);
                result.Content = new StringContent(strReturn, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strReturn);
                return result;
            }
        }

    }
}
