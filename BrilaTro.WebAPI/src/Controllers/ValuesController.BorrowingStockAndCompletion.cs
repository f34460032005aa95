/*
 * Exposes POST endpoints that each take a JSON array in the request body, turn it into a typed
 * list, pass that list to a single service call, and answer with a serialized Result. Every action
 * follows the same path: log the input, reject a null, blank or literal "[]" body, deserialize
 * into List<T>, call the service, copy its return (a string, a bool or a retez with IsSuccess and
 * Mess) onto Success, Message and Data, then write the Result as UTF-8 application/json. Each
 * request builds its own service object, so the actions share only the class's log. No branch sets
 * a status code, so the reply stays at the default 200 and callers must read Success.
 */
using BrilaTro.DataProject;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Net.Http;
using System.Text;

namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        /// <summary>
        /// 借用 生成其他出库
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns>该单单号集成</returns>
        /// 接口：api/BrrowDoc/Create
        [Route("api/BrrowDoc/Create")]
        [HttpPost]
        public HttpResponseMessage BrrowDocCreate([FromBody] object JsonData)
        {
            // Logs the route before any checks, so every request leaves at least this line, even
            // one that is later rejected.
            log.Info("接口：api/BrrowDoc/Create");
            // Adding JsonData to a string calls its ToString, so the log holds the body's JSON
            // text; a null body logs only the label.
            log.Info("借用(生成其他出库)传入值：" + JsonData);
            // No status code is set on any path, so HttpResponseMessage keeps its default 200 OK,
            // and callers tell success from failure only by Success in the body.
            HttpResponseMessage result = new HttpResponseMessage();
            // r gathers the outcome; every branch below sets Success on it before it is
            // serialized.
            Result r = new Result();
            string strResult = string.Empty;
            #region
            // The inner catches absorb parse and service errors, so this outer try only sees
            // exceptions from outside them, such as the body's ToString in the guard, serializing
            // r or building the content.
            try
            {
                // Guard: null, whitespace-only text or exactly "[]" gets the 请传入参数 reply and the
                // service is never called. A JSON object or a non-empty array passes, and
                // deserialization then decides.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // Anything thrown from here on, including the exception raised after a failed
                    // parse, ends in the catch below, where its Message becomes r.Message, so the
                    // service's own exception text reaches the caller.
                    try
                    {
                        List<LANTAVIABrrowDoc> obj = new List<LANTAVIABrrowDoc>();
                        try
                        {
                            // The body is turned back into text and parsed as
                            // List<LANTAVIABrrowDoc>. The target is a list, so a lone object such
                            // as {"a":1} throws here and is not wrapped into a one-item list.
                            obj = JsonConvert.DeserializeObject<List<LANTAVIABrrowDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // The new exception is caught by the catch that closes the middle try,
                            // which logs it again under 调用后台失败 and copies the same 'JSON格式不正确！'
                            // text into r.Message, so the caller gets Success false with that
                            // text.
                            throw new Exception(r.Message);
                        }
                        // A new BrrowDoc for each request; this action keeps nothing between
                        // calls.
                        BrrowDoc ba = new BrrowDoc();
                        // The whole list goes to ConfirmRd09 in one call, and its string return is
                        // the only outcome signal this action reads.
                        string a = ba.ConfirmRd09(obj);
                        // Any non-blank return counts as success and is passed back unchanged: a
                        // return of "ABC-001" gives Success true, Message 接口调用成功！ and Data
                        // "ABC-001".
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            // A null or blank return gives Success false with that value in Data;
                            // Message is not set here, so it keeps whatever a new Result holds and
                            // the caller gets no error text from this branch.
                            r.Success = false;
                            r.Data = a;
                        }
                    }
                    catch (Exception ex2)
                    {
                        // Service exceptions and the rethrown parse error are both logged here
                        // with their full stack, but only the message text goes into the reply.
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    // Missing or empty input is answered without an exception, so the outer catch
                    // is not involved.
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // The normal, failed-service and rejected-input outcomes all reach this point, so
                // they share one serialization step.
                strResult = JsonConvert.SerializeObject(r);
                // The encoding and media type together give a Content-Type of application/json
                // with charset utf-8; strResult is already a string, so ToString returns it
                // unchanged.
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Reached only when something outside the inner catches throws. The reply is
                // rebuilt from ex.Message in the same Result shape, so the caller still gets JSON
                // and not an unhandled error.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("借用(生成其他出库)返回值：" + strResult);
                return result;
            }
        }

        /// <summary>
        /// 归还 生成其他入库
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns>该单单号集成</returns>
        /// 接口：api/ReturnDoc/Create
        [Route("api/ReturnDoc/Create")]
        [HttpPost]
        public HttpResponseMessage ReturnDocCreate([FromBody] object JsonData)
        {
            // Same flow as BrrowDocCreate, but for return documents: the list is read as
            // LANTAVIAReturnDoc and passed to ReturnDoc.ConfirmRd08.
            log.Info("接口：api/ReturnDoc/Create");
            log.Info("归还(生成其他入库)传入值：" + JsonData);
            // Without a status set, the reply is 200 OK on every path, including failures.
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Same guard: null, blank or exactly "[]" is rejected with 请传入参数 before any
                // parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAReturnDoc> obj = new List<LANTAVIAReturnDoc>();
                        try
                        {
                            // A body that is not a JSON array shaped like LANTAVIAReturnDoc items
                            // throws here and is reported as 'JSON格式不正确！'.
                            obj = JsonConvert.DeserializeObject<List<LANTAVIAReturnDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // The throw is caught by the catch that closes the middle try, which
                            // logs it again and writes the same text into r.Message.
                            throw new Exception(r.Message);
                        }
                        // A new ReturnDoc for each request.
                        ReturnDoc ba = new ReturnDoc();
                        // ConfirmRd08 returns a string; a non-blank value means success and is
                        // returned as Data.
                        string a = ba.ConfirmRd08(obj);
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            // A blank or null return gives Success false with no Message set by
                            // this branch; Data holds the blank value.
                            r.Success = false;
                            r.Data = a;
                        }
                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        // The exception's text becomes the caller-facing message; the full stack
                        // stays in the log.
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // Shared exit for the normal, failed and rejected outcomes.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Only exceptions that escape the inner catches get here; the reply is still a
                // serialized Result.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("归还(生成其他入库)返回值：" + strResult);
                return result;
            }
        }

        /// <summary>
        /// 形态转换单新增
        /// </summary>
        /// <param name="JsonData">JOSN格式数据</param>
        /// <returns></returns>
        /// 接口：api/MorphologicalTransformationDoc/Create
        [Route("api/MorphologicalTransformationDoc/Create")]
        [HttpPost]
        public HttpResponseMessage MorphologicalTransformationDocCreate([FromBody] object JsonData)
        {
            // Same flow for shape-change documents: the list is read as LANTAVIAAssemVouch and
            // passed to CreateAssemVouch.Create.
            log.Info("接口：api/MorphologicalTransformationDoc/Create");
            log.Info("形态转换单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Null, blank or "[]" bodies are rejected before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAAssemVouch> obj = new List<LANTAVIAAssemVouch>();
                        try
                        {
                            // Parsing into a list means a single JSON object fails here and is
                            // reported as 'JSON格式不正确！'.
                            obj = JsonConvert.DeserializeObject<List<LANTAVIAAssemVouch>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // Caught by the middle catch, which logs it a second time and returns
                            // the same text in Message.
                            throw new Exception(r.Message);
                        }
                        // A new CreateAssemVouch for each request.
                        CreateAssemVouch ba = new CreateAssemVouch();
                        // Create takes the whole list; a non-blank string back is success and
                        // becomes Data.
                        string a = ba.Create(obj);
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            // A blank return gives Success false and sets no Message in this
                            // branch.
                            r.Success = false;
                            r.Data = a;
                        }
                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        // Whatever Create throws is reported by its message text.
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // Shared exit for all inner outcomes.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Fallback for exceptions outside the inner catches.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("形态转换单返回值：" + strResult);
                return result;
            }
        }
        /// <summary>
        /// 齐套检验 生产下达单新增后触发
        /// </summary>
        /// <param name="JsonData">JOSN格式数据</param>
        /// <returns></returns>
        /// 接口：api/Complete/Approve
        [Route("api/Complete/Approve")]
        [HttpPost]
        public HttpResponseMessage CompleteCreate([FromBody] object JsonData)
        {
            log.Info("接口：api/ReturnDoc/Approve");
            // Same pattern: List<Complete> is passed to ISComplete.ConfirmRd08. This is
            // ISComplete's method, not the ReturnDoc method of the same name used by
            // ReturnDocCreate.
            log.Info("齐套检验接口传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Null, blank or "[]" bodies are rejected before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Complete> obj = new List<Complete>();
                        try
                        {
                            // A non-array body throws here and is reported as 'JSON格式不正确！'.
                            obj = JsonConvert.DeserializeObject<List<Complete>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // Caught by the middle catch, so the caller sees this text with
                            // Success false.
                            throw new Exception(r.Message);
                        }
                        // ISComplete also backs the stock, lot, custom-field and invoice actions
                        // below; each action creates its own instance.
                        ISComplete ba = new ISComplete();
                        string a = ba.ConfirmRd08(obj);
                        // A non-blank string return is success and is returned as Data.
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            // A blank return gives Success false with no Message set here.
                            r.Success = false;
                            r.Data = a;
                        }
                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // Shared exit for all inner outcomes.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Fallback for exceptions outside the inner catches.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + strResult);
                return result;
            }
        }
        /// <summary>
        /// 创建材料出库(生产补料) 生成生产制造发料单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns>该单单号集成</returns>
        /// 接口：api/MOReplenishment/Create
        [Route("api/MOReplenishment/Create")]
        [HttpPost]
        public HttpResponseMessage CreateMOReplenishment([FromBody] object JsonData)
        {
            // Material issue (replenishment) documents: the list is read as LANTAVIARdrecord11 and
            // passed to MOIssueDoc.MOReplenishment. Unlike the actions above, the reply is built
            // in a finally block.
            log.Info("接口：api/MOReplenishment/Create");
            log.Info("创建材料出库(生产补料)传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Null, blank or "[]" bodies are rejected before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIARdrecord11> obj = new List<LANTAVIARdrecord11>();
                        try
                        {
                            // The body is read as a list of LANTAVIARdrecord11 lines.
                            obj = JsonConvert.DeserializeObject<List<LANTAVIARdrecord11>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // Caught by the middle catch, which writes this text into r.Message.
                            throw new Exception(r.Message);
                        }
                        // A new MOIssueDoc for each request.
                        MOIssueDoc ba = new MOIssueDoc();
                        // A non-blank return is success and becomes Data, as in the other
                        // string-returning actions.
                        string a = ba.MOReplenishment(obj);
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            // Here a blank return goes into Message, not Data, so Message holds
                            // that blank or null value and Data is not set.
                            r.Message = a;
                        }
                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        // The exception's message replaces any Message set earlier.
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            #endregion
            catch (Exception ex)
            {
                // Only r is updated here; the response content is written in the finally block.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // finally runs on the normal and the exception paths alike, so the content is
                // always built in one place from whatever r holds. No catch surrounds this block,
                // so an exception thrown while serializing leaves the method.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Logged after the finally block, once for each request that reaches this point.
            log.Debug("创建材料出库(生产补料)返回值：" + strResult);
            return result;
        }

        /// <summary>
        /// 期初现存量获取
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/CurrentStock/Get")]
        [HttpPost]
        public HttpResponseMessage CurrentStockGet([FromBody] object JsonData)
        {
            // Opening stock query: the list is read as Curr and passed to ISComplete.CurrentStock.
            // The result string is returned as Data.
            log.Info("接口：api/CurrentStock/Get");
            log.Info("期初现存量获取传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Null, blank or "[]" bodies are rejected before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Curr> obj = new List<Curr>();
                        try
                        {
                            // A body that is not an array of Curr-shaped items throws here and is
                            // reported as 'JSON格式不正确！'.
                            obj = JsonConvert.DeserializeObject<List<Curr>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // Caught by the middle catch, so this text reaches the caller with
                            // Success false.
                            throw new Exception(r.Message);
                        }
                        ISComplete ba = new ISComplete();
                        // CurrentStock returns a string; a non-blank value is success and is
                        // returned unchanged as Data.
                        string a = ba.CurrentStock(obj);
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            // A blank return, even one meaning no stock was found, gives Success
                            // false with Data blank and no Message set here.
                            r.Data = a;
                        }
                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // Shared exit for all inner outcomes.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Fallback for exceptions outside the inner catches.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + strResult);
                return result;
            }
        }
        /// <summary>
        /// 期初现存量获取
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/CurrentStockNEW/Get")]
        [HttpPost]
        public HttpResponseMessage CurrentStockamnewGet([FromBody] object JsonData)
        {
            // Same input type and handling as CurrentStockGet; the only difference is the service
            // call, CurrentStockNEW instead of CurrentStock.
            log.Info("接口：api/CurrentStock/Get");
            log.Info("期初现存量获取传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Null, blank or "[]" bodies are rejected before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Curr> obj = new List<Curr>();
                        try
                        {
                            // A non-array body throws here and is reported as 'JSON格式不正确！'.
                            obj = JsonConvert.DeserializeObject<List<Curr>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        ISComplete ba = new ISComplete();
                        // A non-blank string is success and becomes Data; a blank one gives
                        // Success false.
                        string a = ba.CurrentStockNEW(obj);
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            r.Data = a;
                        }
                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        // The exception's message is what the caller sees.
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // Shared exit for all inner outcomes.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Fallback for exceptions outside the inner catches.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + strResult);
                return result;
            }
        }

        /// <summary>
        /// 用户WEB接口调用【审核入库及倒冲】
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/Rd1011/Approve")]
        [HttpPost]
        public HttpResponseMessage APIConfirmRdrecord1011([FromBody] object JsonData)
        {
            // Approval with backflush: unlike the other actions, the body is logged only after it
            // passes the guard, so a rejected request leaves just this route line.
            log.Info("接口：api/Rd1011/Approve");
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Null, blank or "[]" bodies are rejected before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    // The \r\n on both sides puts the JSON on its own lines in the log.
                    log.Info("\r\n 审核入库及倒冲 JSON数据：" + JsonData + "\r\n");
                    try
                    {
                        List<ICSRD1011> obj = new List<ICSRD1011>();
                        try
                        {
                            // The body is parsed as List<ICSRD1011>; a non-array body throws here.
                            obj = JsonConvert.DeserializeObject<List<ICSRD1011>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // Caught by the middle catch, which returns this text in Message.
                            throw new Exception(r.Message);
                        }
                        // A new RD1011 for each request.
                        RD1011 ba = new RD1011();
                        // ConfirmRD1011 returns a bool, so neither branch sets Data; the caller
                        // gets only Success and a fixed message.
                        bool a = ba.ConfirmRD1011(obj);
                        if (a == false)
                        {
                            // A false return gives the fixed text 接口调用失败！. Any detail reaches the
                            // caller only if ConfirmRD1011 throws, since the catch below copies
                            // the exception's message.
                            r.Success = false;
                            r.Message = "接口调用失败！";
                        }
                        else
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                        }

                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // Shared exit for all inner outcomes.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Fallback for exceptions outside the inner catches.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
        }

        /// <summary>
        /// ERP单据条码删除
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/ERPLot/DELETE")]
        [HttpPost]
        public HttpResponseMessage DELETELOT([FromBody] object JsonData)
        {
            // Deletes barcode (lot) records: the list is read as LOTNO and passed to
            // ISComplete.CONFLOTDELETE.
            log.Info("接口：api/ERPLot/DELETE");
            log.Info("删除对应条码信息：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Null, blank or "[]" bodies are rejected before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LOTNO> obj = new List<LOTNO>();
                        try
                        {
                            // A non-array body throws here and is reported as 'JSON格式不正确！'.
                            obj = JsonConvert.DeserializeObject<List<LOTNO>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        ISComplete ba = new ISComplete();
                        // CONFLOTDELETE returns a retez; IsSuccess chooses the branch and Mess
                        // supplies the failure text.
                        retez a = ba.CONFLOTDELETE(obj);
                        // If the call returns null, reading IsSuccess throws, and the catch below
                        // reports that exception's message.
                        if (a.IsSuccess == true)
                        {
                            r.Success = true;
                            // Success carries no Data; the caller learns only that the call
                            // succeeded.
                            r.Message = "接口调用成功！";
                        }
                        else
                        {
                            r.Success = false;
                            // The service's Mess text is passed straight through as the reply
                            // message.
                            r.Message = a.Mess;
                        }
                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // Shared exit for all inner outcomes.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Fallback for exceptions outside the inner catches.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + strResult);
                return result;
            }
        }

        /// <summary>
        /// 更新单据自定义字段值处理接口
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/CDEFIND/UPDATE")]
        [HttpPost]
        public HttpResponseMessage CDEFIND([FromBody] object JsonData)
        {
            // Updates custom field values on documents: the list is read as UPDATECDEFIND and
            // passed to ISComplete.CDEFINE.
            log.Info("接口：api/CDEFIND/UPDATE");
            log.Info("更新单据自定义字段值处理接口：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Null, blank or "[]" bodies are rejected before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<UPDATECDEFIND> obj = new List<UPDATECDEFIND>();
                        try
                        {
                            // A non-array body throws here and is reported as 'JSON格式不正确！'.
                            obj = JsonConvert.DeserializeObject<List<UPDATECDEFIND>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        ISComplete ba = new ISComplete();
                        // The retez result is read the same way as in DELETELOT: IsSuccess for the
                        // outcome, Mess for failure text.
                        retez a = ba.CDEFINE(obj);
                        if (a.IsSuccess == true)
                        {
                            r.Success = true;
                            // No Data on success, only the fixed message.
                            r.Message = "接口调用成功！";
                        }
                        else
                        {
                            r.Success = false;
                            // The failure reason comes from the service's Mess.
                            r.Message = a.Mess;
                        }
                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // Shared exit for all inner outcomes.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Fallback for exceptions outside the inner catches.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + strResult);
                return result;
            }
        }
        /// <summary>
        /// 新增采购发票
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/PurBillVouch/Create")]
        [HttpPost]
        public HttpResponseMessage PurBillVouchCreate([FromBody] object JsonData)
        {
            // Creates purchase invoices: the list is read as PurBillVouch and passed to
            // ISComplete.PurBillVouchCEREA, and the retez result is read as in the two actions
            // above.
            log.Info("接口：api/PurBillVouch/Create");
            log.Info("新增采购发票：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string strResult = string.Empty;
            #region
            try
            {
                // Null, blank or "[]" bodies are rejected before parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<PurBillVouch> obj = new List<PurBillVouch>();
                        try
                        {
                            // A non-array body throws here and is reported as 'JSON格式不正确！'.
                            obj = JsonConvert.DeserializeObject<List<PurBillVouch>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        ISComplete ba = new ISComplete();
                        // The whole list goes to PurBillVouchCEREA in one call; IsSuccess decides
                        // the reply.
                        retez a = ba.PurBillVouchCEREA(obj);
                        if (a.IsSuccess == true)
                        {
                            r.Success = true;
                            // No Data is set on success, so the reply carries only Success and the
                            // fixed message.
                            r.Message = "接口调用成功！";
                        }
                        else
                        {
                            r.Success = false;
                            // Mess from the service becomes the reply message on failure.
                            r.Message = a.Mess;
                        }
                    }
                    catch (Exception ex2)
                    {
                        log.Error("调用后台失败：" + ex2.ToString());
                        r.Success = false;
                        r.Message = ex2.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
                // Shared exit for all inner outcomes.
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + strResult);
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                // Fallback for exceptions outside the inner catches; the reply keeps the same
                // Result shape.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
                strResult = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(strResult, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + strResult);
                return result;
            }
        }
    }
}
