/*
 * Exposes HTTP POST endpoints that take a JSON array of document records, pass it to a matching
 * DataProject business class, and wrap the outcome in an Entity.Result that becomes the JSON
 * response body. Every action follows the same path: log the route and raw body, reject a null,
 * blank or "[]" body, deserialize the body text into a typed list, call one business method, then
 * map the string it returns onto Success, Message and Data. Delete and Approve actions treat an
 * empty string from the business layer as success and any other text as the error. Get and Create
 * actions treat non-empty text as the payload and an empty string as failure. A finally block
 * builds the response content on every handled path, and the HTTP status is never changed from its
 * default. The only state the actions share is the class's log field; each request builds its own
 * business object.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web.Http;

using log4net;

using Newtonsoft.Json;

namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        #region 委外退料单
        /// <summary>
        /// 删除委外退料单
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/ManufactureReceiveDoc/Delete")]
        public HttpResponseMessage DeleteManufactureReceiveDoc([FromBody]object JsonData)
        {
            // The route is logged before the raw body, so in the log each request's input sits
            // directly under the endpoint that received it.
            log.Info("接口：api/ManufactureReceiveDoc/Delete");
            log.Info("删除委外退料单传入值：" + JsonData);
            // A newly constructed HttpResponseMessage keeps its default 200 OK status, and nothing
            // here changes it. A failed call is therefore reported only through Success being
            // false in the JSON body, never through the HTTP status code.
            HttpResponseMessage response = new HttpResponseMessage(); ;
            // result collects the outcome across all the nested try blocks. Whichever branch or
            // catch writes to it last, before the finally block, decides the Success and Message
            // the caller receives.
            Entity.Result result = new Entity.Result();
            // Declared outside the try blocks so that the finally block can fill it and the Debug
            // log after finally can print the same text that was sent.
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // This inner try catches both the rethrown deserialization error and any
                    // exception from the business call. Either one becomes a failed Result whose
                    // Message is the exception's Message text.
                    try
                    {
                        // The list type fixes which entity the request body must describe. For
                        // this action that entity is the outsourced material-return document, not
                        // a sales shipment.
                        List<Entity.LANTAVIAManufactureReceiveDoc> model = new List<Entity.LANTAVIAManufactureReceiveDoc>();
                        // 序列化对象
                        try
                        {
                            // The raw body is rendered back to text and parsed again, so the JSON
                            // shape must match a list of LANTAVIAManufactureReceiveDoc. A single object
                            // instead of an array makes this call throw.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIAManufactureReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // Rethrowing leaves the try before the business object is created. The
                            // enclosing catch logs the error a second time under the backend-call
                            // heading and copies ex.Message, which is this same text. The caller
                            // therefore receives "JSON格式不正确！" with Success false.
                            throw new Exception(result.Message);
                        }


                        // A new business object is created for each request, so no data-layer
                        // instance carries state from one call to the next.
                        DataProject.ManufactureReceiveDoc business = new DataProject.ManufactureReceiveDoc();
                        // For this delete, the business layer's return value is an error
                        // description. An empty or whitespace string means the delete went
                        // through.
                        string dataStr = business.Delete(model);

                        // Example: Delete returns "" and the result is Success true with the fixed
                        // success message and no Data. If Delete returns any non-blank reason, the
                        // result is Success false, and that reason is passed through unchanged as
                        // Message.
                        if (string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Concatenating the exception writes its full ToString, stack trace
                        // included, to the log. Only ex.Message reaches the caller.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    // Reached when the body is missing, blank, or renders exactly as the text
                    // "[]". No deserialization or business call happens on this path.
                    result.Success = false;
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // The inner try wraps all the work after the guard. This outer catch therefore
                // mainly sees exceptions raised while evaluating the guard condition, such as from
                // JsonData.ToString(), or from logging inside the inner catch.
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Logs the exact JSON returned, at Debug level, while the request lines use Info. A
            // log threshold above Debug keeps the inputs but drops the responses.
            log.Debug("删除委外退料单返回值：" + jsonString);
            return response;
        }
        #endregion

        #region 销售出库单

        #region 获取或创建
        /// <summary>
        /// 获取销售出库单
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipmentDoc/Get")]
        public HttpResponseMessage GetSalesShipmentDoc([FromBody]object JsonData)
        {
            // Uses the same request pipeline as DeleteManufactureReceiveDoc, but with the Get
            // convention: the business layer's string is the payload, not an error.
            log.Info("接口：api/SalesShipmentDoc/Get");
            log.Info("获取销售出库单传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The list type is LANTAVIASalesShipmentDoc, which is shared with the
                        // create, approve and delete sales shipment actions below.
                        List<Entity.LANTAVIASalesShipmentDoc> model = new List<Entity.LANTAVIASalesShipmentDoc>();
                        // 序列化对象
                        try
                        {
                            // If the body is valid JSON but not a list of LANTAVIASalesShipmentDoc,
                            // this catch sets the format message. Execution then continues with
                            // the business call.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // Throwing here leaves the try before business.Get runs. The enclosing
                            // catch puts this same message into Result. A body that is valid JSON
                            // but not a LANTAVIASalesShipmentDoc array ends with Success false,
                            // "JSON格式不正确！" and no Data.
                            throw new Exception(result.Message);
                        }


                        DataProject.SalesShipmentDoc business = new DataProject.SalesShipmentDoc();
                        // The string Get returns is stored in Result.Data as-is, without being
                        // parsed. When Result is serialized, Data appears in the response as a
                        // quoted JSON string, not as a nested object.
                        string dataStr = business.Get(model);

                        // The polarity is the reverse of the Delete and Approve actions. Example:
                        // Get returns "[{...}]", giving Success true with that text in Data. Get
                        // returns "", giving Success false with Message "".
                        if (!string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = dataStr;
                        }
                        else
                        {
                            result.Success = false;
                            // Message receives the same empty or whitespace text that failed the
                            // test, or null if Get returned null. The caller gets no descriptive
                            // reason on this path.
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Covers both the rethrown format error and any exception thrown inside
                        // business.Get. In both cases Data stays unset.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    // An empty body never reaches the business layer, so a Get with no criteria
                    // returns this message rather than any data.
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Same role as the outer catch in DeleteManufactureReceiveDoc: it mainly handles
                // failures while checking JsonData itself.
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The Debug entry includes Data, so large Get results are written to the log in full.
            log.Debug("获取销售出库单返回值：" + jsonString);
            return response;
        }

        /// <summary>
        /// 创建销售出库单
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipmentDoc/Create")]
        public HttpResponseMessage CreateSalesShipmentDoc([FromBody]object JsonData)
        {
            // Creates through business.CreateSalesShipmentDoc. The routes
            // api/SalesShipmentDocMF/Create and api/SalesShipDoc/Create accept the same body type
            // but call CreateSalesShipmentDocNEW and CreateSalesShipDoc instead.
            log.Info("接口：api/SalesShipmentDoc/Create");
            // This input log text is the same as in the other create actions. Only the route line
            // logged just before it tells them apart.
            log.Info("创建销售出库单传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // Each element of the posted array becomes one LANTAVIASalesShipmentDoc,
                        // and the whole list goes to the business layer in a single call.
                        List<Entity.LANTAVIASalesShipmentDoc> model = new List<Entity.LANTAVIASalesShipmentDoc>();
                        // 序列化对象
                        try
                        {
                            // With Json.NET's default settings, property names match without
                            // regard to case, and properties the entity lacks are ignored. A
                            // misspelled field therefore arrives as its default value instead of
                            // causing the format error.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // A body that cannot be read as the list stops here. Nothing has been
                            // created, because the business object is built only after this point.
                            throw new Exception(result.Message);
                        }


                        DataProject.SalesShipmentDoc business = new DataProject.SalesShipmentDoc();
                        // On success the returned string is treated as the created document's
                        // data. Any exception the method throws becomes the failed Message through
                        // the catch below.
                        string dataStr = business.CreateSalesShipmentDoc(model);

                        // Example: CreateSalesShipmentDoc returns text, giving Success true with
                        // that text in Data. It returns blank, giving Success false with the blank
                        // text as Message.
                        if (!string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = dataStr;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Once business.CreateSalesShipmentDoc has started, an exception here says
                        // nothing about how far the creation got. Only the message is reported.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    // Same empty-body response as the other actions. No create is attempted.
                    result.Success = false;
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Covers failures while checking the raw body before any create call.
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The response log text also matches the other create actions. The route line at the
            // start of the request identifies which one ran.
            log.Debug("创建销售出库单返回值：" + jsonString);
            return response;
        }

        /// <summary>
        /// 创建销售出库单
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipmentDocMF/Create")]
        public HttpResponseMessage CreateSalesShipmentDocMF([FromBody]object JsonData)
        {
            // This route shares the LANTAVIASalesShipmentDoc input with the other create endpoints. It
            // dispatches to CreateSalesShipmentDocNEW instead.
            log.Info("接口：api/SalesShipmentDocMF/Create");
            // Logs the same input text as CreateSalesShipmentDoc, even though this request goes to
            // a different business method.
            log.Info("创建销售出库单传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // Accepts the same LANTAVIASalesShipmentDoc list as the other create
                        // routes, so one body can be posted to any of them.
                        List<Entity.LANTAVIASalesShipmentDoc> model = new List<Entity.LANTAVIASalesShipmentDoc>();
                        // 序列化对象
                        try
                        {
                            // Parsing failures behave as in the other actions: the format message
                            // is set, the error is rethrown, and CreateSalesShipmentDocNEW is
                            // never called.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        DataProject.SalesShipmentDoc business = new DataProject.SalesShipmentDoc();
                        // Apart from this call, the body checks and the mapping of the returned
                        // string match CreateSalesShipmentDoc. A change to one create path's
                        // checks has to be repeated in each of these actions to keep them
                        // consistent.
                        string dataStr = business.CreateSalesShipmentDocNEW(model);

                        // Non-blank return means success, and the text goes into Data unchanged.
                        if (!string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = dataStr;
                        }
                        else
                        {
                            // Blank return means failure, with the blank or null text as Message.
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from CreateSalesShipmentDocNEW are caught here and reported
                        // through ex.Message.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    // Rejected before parsing when the body is null, blank or exactly "[]".
                    result.Success = false;
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Handles exceptions raised while the guard reads JsonData.
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Logged at Debug after the finally block has built the response content.
            log.Debug("创建销售出库单返回值：" + jsonString);
            return response;
        }

        #endregion

        #region 创建销售出库单
        /// <summary>
        /// 创建销售出库单
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipDoc/Create")]
        public HttpResponseMessage CreateSalesShipDoc([FromBody]object JsonData)
        {
            // The route path uses SalesShipDoc rather than SalesShipmentDoc. Clients must post to
            // this exact path to reach CreateSalesShipDoc.
            log.Info("接口：api/SalesShipDoc/Create");
            log.Info("创建销售出库单传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // Uses the same entity list as the SalesShipmentDoc create routes.
                        List<Entity.LANTAVIASalesShipmentDoc> model = new List<Entity.LANTAVIASalesShipmentDoc>();
                        // 序列化对象
                        try
                        {
                            // A JSON array of LANTAVIASalesShipmentDoc is required. Any parse
                            // failure goes to the catch below, which rethrows the format message.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        // Uses the same business class as the other sales shipment actions, but
                        // calls its CreateSalesShipDoc method.
                        DataProject.SalesShipmentDoc business = new DataProject.SalesShipmentDoc();
                        // The returned string is read with the Create convention: text means
                        // success and becomes Data.
                        string dataStr = business.CreateSalesShipDoc(model);

                        if (!string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = dataStr;
                        }
                        else
                        {
                            // If CreateSalesShipDoc returns blank text, the caller gets Success
                            // false and that blank text as Message.
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception from CreateSalesShipDoc ends up here, and the caller sees
                        // only its Message.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    // No business call is made on an empty body.
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The returned Result JSON is logged at Debug level for this route.
            log.Debug("创建销售出库单返回值：" + jsonString);
            return response;
        }
        #endregion

        /// <summary>
        /// 审核销售出库单
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipmentDoc/Approve")]
        public HttpResponseMessage ApproveSalesShipmentDoc([FromBody]object JsonData)
        {
            // Approve uses the Delete convention for the business layer's return value, not the
            // Get/Create one.
            log.Info("接口：api/SalesShipmentDoc/Approve");
            log.Info("审核销售出库单传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The approval request carries full LANTAVIASalesShipmentDoc entries.
                        // Which fields Approve actually reads is decided in the business layer.
                        List<Entity.LANTAVIASalesShipmentDoc> model = new List<Entity.LANTAVIASalesShipmentDoc>();
                        // 序列化对象
                        try
                        {
                            // Parse failures give the format message, and Approve is not called.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        DataProject.SalesShipmentDoc business = new DataProject.SalesShipmentDoc();
                        // Approve reports problems as returned text. An empty string is success,
                        // and Result.Data stays unset on every path of this action.
                        string dataStr = business.Approve(model);

                        // Example: Approve returns "" and the result is Success true. Approve
                        // returns a reason and the result is Success false with that reason as
                        // Message.
                        if (string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception during approval reaches the caller as ex.Message with
                        // Success false.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    // An empty body gives this message, and nothing is approved.
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Debug log of the approval response.
            log.Debug("审核销售出库单返回值：" + jsonString);
            return response;
        }

        /// <summary>
        /// 删除销售出库单
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipmentDoc/Delete")]
        public HttpResponseMessage DeleteSalesShipmentDoc([FromBody]object JsonData)
        {
            // Deletes sales shipment documents through the same business class used by the Get,
            // Create and Approve actions above.
            log.Info("接口：api/SalesShipmentDoc/Delete");
            log.Info("删除销售出库单传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The body is the same LANTAVIASalesShipmentDoc list shape as the Get and
                        // Create requests.
                        List<Entity.LANTAVIASalesShipmentDoc> model = new List<Entity.LANTAVIASalesShipmentDoc>();
                        // 序列化对象
                        try
                        {
                            // An unreadable body stops the request before anything is deleted.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        DataProject.SalesShipmentDoc business = new DataProject.SalesShipmentDoc();
                        // The return value follows the same rule as DeleteManufactureReceiveDoc:
                        // empty text means deleted, and other text is the error.
                        string dataStr = business.Delete(model);

                        // Blank means success with no Data. Non-blank text is copied into Message
                        // as the reason.
                        if (string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown by Delete are reported only through their Message.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    // An empty body returns this message, and nothing is deleted.
                    result.Success = false;
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Logs the serialized delete response at Debug level.
            log.Debug("删除销售出库单返回值：" + jsonString);
            return response;
        }
        #endregion

        #region 销售出库单红字

        #region 获取或创建
        /// <summary>
        /// 获取销售出库单红字
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipmentDocNegative/Get")]
        public HttpResponseMessage GetSalesShipmentDocNegative([FromBody]object JsonData)
        {
            // Reversal notes use their own entity type, LANTAVIASalesShipmentDocNegative. A body shaped
            // for LANTAVIASalesShipmentDoc may deserialize here, but it still has to match this type's
            // fields.
            log.Info("接口：api/SalesShipmentDocNegative/Get");
            // Negative (reversal) documents have their own group of Get, Create, Approve and
            // Delete actions that mirror the sales shipment ones, using separate entity and
            // business types.
            log.Info("获取销售出库单红字传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The element type is LANTAVIASalesShipmentDocNegative, not
                        // LANTAVIASalesShipmentDoc, so the body must follow this type's fields.
                        List<Entity.LANTAVIASalesShipmentDocNegative> model = new List<Entity.LANTAVIASalesShipmentDocNegative>();
                        // 序列化对象
                        try
                        {
                            // Only the shape of the JSON is checked here. Whether the values make
                            // sense is left to the business layer.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        // DataProject.SalesShipmentDocNegative is a different business class from
                        // SalesShipmentDoc, so reversal requests never pass through the shipment
                        // methods in this file.
                        DataProject.SalesShipmentDocNegative business = new DataProject.SalesShipmentDocNegative();
                        string dataStr = business.Get(model);

                        // Get convention: non-blank text is the payload and goes into Data; blank
                        // text is failure.
                        if (!string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = dataStr;
                        }
                        else
                        {
                            result.Success = false;
                            // On a blank return the caller gets Success false with the blank or
                            // null text as Message.
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the reversal Get are caught and returned as Message.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    // An empty body returns this message without any lookup.
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Debug log of the reversal Get response, including any Data text.
            log.Debug("获取销售出库单红字返回值：" + jsonString);
            return response;
        }

        /// <summary>
        /// 创建销售出库单红字
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipmentDocNegative/Create")]
        public HttpResponseMessage CreateSalesShipmentDocNegative([FromBody]object JsonData)
        {
            // The route log line has a trailing comma, so a log search by exact route text has to
            // include it.
            log.Info("接口：api/SalesShipmentDocNegative/Create,");
            // The input log text is the same as the positive sales shipment create actions. The
            // route line above is the only thing that marks this as a reversal create.
            log.Info("创建销售出库单传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The reversal create takes a list of LANTAVIASalesShipmentDocNegative,
                        // and the whole list goes in one call.
                        List<Entity.LANTAVIASalesShipmentDocNegative> model = new List<Entity.LANTAVIASalesShipmentDocNegative>();
                        // 序列化对象
                        try
                        {
                            // Parse failures here rethrow the format message, and nothing is
                            // created.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        DataProject.SalesShipmentDocNegative business = new DataProject.SalesShipmentDocNegative();
                        // On success the returned string becomes Data, following the same rule as
                        // the positive create actions.
                        string dataStr = business.CreateSalesShipmentDocNegative(model);

                        // Non-blank text means success. A blank return gives Success false with
                        // the blank text as Message.
                        if (!string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = dataStr;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown during the reversal create reach the caller only as
                        // ex.Message.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    // An empty body returns this message, and no reversal is created.
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The response log text is the same as the positive create actions.
            log.Debug("创建销售出库单返回值：" + jsonString);
            return response;
        }
        #endregion

        /// <summary>
        /// 审核销售出库单红字
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipmentDocNegative/Approve")]
        public HttpResponseMessage ApproveSalesShipmentDocNegative([FromBody]object JsonData)
        {
            // The reversal approve follows the Delete/Approve convention: an empty return means
            // success.
            log.Info("接口：api/SalesShipmentDocNegative/Approve");
            log.Info("审核销售出库单红字传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The body holds the same LANTAVIASalesShipmentDocNegative list shape used
                        // by the other reversal actions.
                        List<Entity.LANTAVIASalesShipmentDocNegative> model = new List<Entity.LANTAVIASalesShipmentDocNegative>();
                        // 序列化对象
                        try
                        {
                            // An unreadable body ends with the format message before Approve runs.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        DataProject.SalesShipmentDocNegative business = new DataProject.SalesShipmentDocNegative();
                        // Approve's return value is treated as an error message when it is not
                        // blank.
                        string dataStr = business.Approve(model);

                        // Example: "" gives Success true with no Data. A non-blank reason gives
                        // Success false with that reason.
                        if (string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the reversal Approve are turned into a failed Result.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    // An empty body returns this message, and nothing is approved.
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Debug log of the reversal approval response.
            log.Debug("审核销售出库单红字返回值：" + jsonString);
            return response;
        }

        /// <summary>
        /// 删除销售出库单红字
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesShipmentDocNegative/Delete")]
        public HttpResponseMessage DeleteSalesShipmentDocNegative([FromBody]object JsonData)
        {
            // The reversal delete follows the same empty-means-success rule as the other Delete
            // actions.
            log.Info("接口：api/SalesShipmentDocNegative/Delete");
            log.Info("删除销售出库单红字传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The request list uses the reversal entity type, matching the reversal
                        // Get, Create and Approve actions.
                        List<Entity.LANTAVIASalesShipmentDocNegative> model = new List<Entity.LANTAVIASalesShipmentDocNegative>();
                        // 序列化对象
                        try
                        {
                            // A body that cannot be read as this list stops the request before
                            // anything is deleted.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesShipmentDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        DataProject.SalesShipmentDocNegative business = new DataProject.SalesShipmentDocNegative();
                        // The business layer's return value is an error description, and blank
                        // means the reversal was deleted.
                        string dataStr = business.Delete(model);

                        // Blank gives Success true without Data. Any other text is returned as
                        // Message with Success false.
                        if (string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown by the reversal Delete reach the caller only as their
                        // Message.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    // An empty body returns this message, and nothing is deleted.
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Debug log of the reversal delete response.
            log.Debug("删除销售出库单红字返回值：" + jsonString);
            return response;
        }
        #endregion

        #region 销售订单
        /// <summary>
        /// 获取销售订单
        /// </summary>
        /// <param name="JsonData">传入值</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/SalesOrder/Get")]
        public HttpResponseMessage GetSalesOrder([FromBody]object JsonData)
        {
            // The sales order lookup uses the same pipeline, with its own entity type and business
            // class.
            log.Info("接口：api/SalesOrder/Get");
            log.Info("获取销售订单传入值：" + JsonData);
            HttpResponseMessage response = new HttpResponseMessage(); ;
            Entity.Result result = new Entity.Result();
            string jsonString = string.Empty;
            ///验证参数
            try
            {
                /// json字段不为空
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIASalesOrder> model = new List<Entity.LANTAVIASalesOrder>();
                        // 序列化对象
                        try
                        {
                            // The body must be a JSON array of LANTAVIASalesOrder. A single object or a
                            // different shape falls into the catch below.
                            model = JsonConvert.DeserializeObject<List<Entity.LANTAVIASalesOrder>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex);
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        // DataProject.SalesOrder is separate from the shipment classes, so this
                        // lookup does not go through their methods.
                        DataProject.SalesOrder business = new DataProject.SalesOrder();
                        // The returned string is the payload and is placed in Data unchanged.
                        string dataStr = business.Get(model);

                        // Get convention: non-blank text means success. Example: "" gives Success
                        // false with Message "" and no Data.
                        if (!string.IsNullOrWhiteSpace(dataStr))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = dataStr;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = dataStr;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the sales order lookup are reported through ex.Message.
                        log.Error("调用后台失败：" + ex);
                        result.Success = false;
                        result.Message = ex.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    // An empty body returns this message without querying any orders.
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Handles exceptions raised while the guard reads JsonData.
                log.Error("参数检验失败：" + ex);
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                ///序列化成JSON格式字符串
                jsonString = JsonConvert.SerializeObject(result);
                ///返回数据
                response.Content = new StringContent(jsonString, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Logs the full sales order response, including Data, at Debug level.
            log.Debug("获取销售订单返回值：" + jsonString);
            return response;
        }

        #endregion
    }
}
