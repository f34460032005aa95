/*
 * Exposes HTTP POST endpoints that each take a JSON array in the request body, parse it into a
 * typed entity list and pass it to a backend object: ICSMOIssueDocNegative lists for production
 * return slips, and LANTAVIAOutsourcing lists for subcontract orders, their material lists, issue
 * slips and return slips. Every handler follows one shape: log the input, refuse a null, blank or
 * [] body, deserialize, call the backend, then map the returned string onto a Result whose
 * Success, Message and Data are serialized as the UTF-8 JSON reply. Create and Get handlers treat
 * a non-blank string as the data to send back. Approve and Delete handlers treat a blank string as
 * success and any text as the error. The handlers share no state beyond the log they write to, and
 * each request builds its own backend object.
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
        #region 创建生产退料单（补料）
        /// <summary>
        /// 创建生产退料单（补料）
        /// </summary>
        /// <param name="JsonData">创建生产退料单（补料）</param>
        /// <returns></returns>
        [Route("api/MOIssueDocNegativeblnew/Create"), HttpPost]
        public HttpResponseMessage MOIssueDocNegativeblnew([FromBody] object JsonData)
        {
            // Each request logs the route and the raw body before any check, so rejected or failed
            // calls still leave their input in the log; when the body is missing, the
            // null-conditional yields null and the log line simply ends after the colon.
            log.Info("接口：api/MOIssueDocNegativeblnew/Create");
            log.Info("创建生产退料单（补料）传入值：" + JsonData?.ToString());
            // A new HttpResponseMessage starts with status 200 OK and nothing here changes it, so
            // every outcome, failures included, goes back as 200 and the caller must read Success
            // in the body.
            HttpResponseMessage result = new HttpResponseMessage();
            // r is filled in by whichever branch runs, and the finally block serializes whatever
            // state it holds at that point; str holds the reply text once the finally block has
            // run.
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // Web API binds the body as an untyped object, and its printed text is what gets
                // checked and then parsed. The guard refuses a missing body, blank text and text
                // equal to [], so an empty array does not reach the backend: a body of [] gives
                // Success false with 请传入参数. A one-item array such as [{}] passes and becomes one
                // entity with default field values.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The entity type decides which JSON fields are read; with Newtonsoft's
                        // default settings, property names in the body that the type lacks are
                        // skipped, not reported.
                        List<Entity.ICSMOIssueDocNegative> list = new List<ICSMOIssueDocNegative>();
                        try
                        {
                            // The body has to be a JSON array. A single object such as {} cannot
                            // become a List, so this call throws and control moves to the catch
                            // that reports JSON格式不正确！.
                            list = JsonConvert.DeserializeObject<List<ICSMOIssueDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            // The parse error is logged in full and then rethrown as a plain
                            // exception holding only the short message. The catch one level out
                            // logs it again under 调用后台失败 and copies that same message into r, so a
                            // bad body produces two error log entries and one short reply message.
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        MOIssueDocNegatives mOIssueDocNegatives = new MOIssueDocNegatives();
                        // CreateRd11blnew receives the whole parsed list in one call and returns
                        // one string for the batch; any exception it throws is caught below and
                        // turned into a failure reply.
                        string a = mOIssueDocNegatives.CreateRd11blnew(list);
                        // A non-blank return is success and is sent back unchanged as Data. A
                        // blank return counts as failure and Message gets that blank value, so a
                        // return of "" gives Success false, an empty Message and no Data.
                        if(!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Reached by backend exceptions and by the rethrown parse error alike; the
                        // caller gets only the exception's message, while the full text with its
                        // stack trace stays in the log.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else 
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // The only statements outside the inner try are the logging, the setup and the
                // guard, so this catch covers exceptions raised there, for example while printing
                // JsonData.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // A finally block runs after the try and after any catch that handled an error, so
                // Content is set to the serialized Result whatever branch ran. It is sent as
                // application/json in UTF-8, which carries the Chinese message text intact.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Logged after the reply is built, so this debug entry holds exactly the JSON text
            // sent back.
            log.Debug("创建生产退料单返回值：" + str);
            return result;
        }
        #endregion

        #region 审核生产退料单（补料）
        /// <summary>
        /// 审核生产退料单
        /// </summary>
        /// <param name="JsonData">生产退料单（补料）</param>
        /// <returns></returns>
        [Route("api/MOIssueDocNegative/Approve"), HttpPost]
        public HttpResponseMessage ApproveMOIssueDocNegatives([FromBody] object JsonData)
        {
            // Approves the same ICSMOIssueDocNegative list, but under the MOIssueDocNegative route
            // prefix rather than MOIssueDocNegativeblnew, so clients use two prefixes for one
            // document type. The guard, parse and reply steps match the create handler above.
            log.Info("接口：api/MOIssueDocNegative/Approve");
            log.Info("审核生产退料单传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // An empty array is refused here, so Approve is not called with zero items through
                // this route.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.ICSMOIssueDocNegative> list = new List<ICSMOIssueDocNegative>();
                        try
                        {
                            // As with create, only a JSON array of ICSMOIssueDocNegative items
                            // gets past this line.
                            list = JsonConvert.DeserializeObject<List<ICSMOIssueDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // Rethrowing sends control to the catch just below, which overwrites r
                            // with the same values, so the reply reads JSON格式不正确！.
                            throw new Exception(r.Message);
                        }
                        MOIssueDocNegatives mOIssueDocNegatives = new MOIssueDocNegatives();
                        // Approve reports its outcome through the return value alone: a blank
                        // string means the approval went through, and any text is the reason it
                        // did not.
                        string a = mOIssueDocNegatives.Approve(list);
                        // This test is the reverse of the create handler's. A return of "" gives
                        // Success true with 接口调用成功！ and no Data, while any non-blank text becomes
                        // Message with Success false.
                        if (string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Exceptions from Approve end here as Success false. In the reply they
                        // look like a refusal returned as text, since both set only Message.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from the guard and setup reach this outer catch.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // The finally block builds the reply body on every path, including after a caught
                // error.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The logged text equals the body sent to the caller.
            log.Debug("审核生产退料单返回值：" + str);
            return result;
        }
        #endregion

        #region 删除生产退料单（补料）
        /// <summary>
        /// 删除生产退料单
        /// </summary>
        /// <param name="JsonData">生产退料单（补料）</param>
        /// <returns></returns>
        [Route("api/MOIssueDocNegative/Delete"), HttpPost]
        public HttpResponseMessage DeleteMOIssueDocNegatives([FromBody] object JsonData)
        {
            // Deletion takes the same ICSMOIssueDocNegative list as approval and reads its result
            // the same way: blank means done, and text is the reason it failed.
            log.Info("接口：api/MOIssueDocNegative/Delete");
            log.Info("删除生产退料单传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // Since [] is refused here, an empty array does not reach Delete from this route.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.ICSMOIssueDocNegative> list = new List<ICSMOIssueDocNegative>();
                        try
                        {
                            // The list may hold several items; all of them are handed to Delete
                            // together.
                            list = JsonConvert.DeserializeObject<List<ICSMOIssueDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        MOIssueDocNegatives mOIssueDocNegatives = new MOIssueDocNegatives();
                        // The whole list goes to Delete in one call and a single string comes
                        // back, so the reply carries one outcome for the batch, not one per item.
                        string a = mOIssueDocNegatives.Delete(list);
                        // Blank means success, as in approval: "" gives Success true, and any
                        // returned text is passed to the caller as Message with Success false.
                        if (string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Backend exceptions and the rethrown parse error both end here; only
                        // their message text goes into the reply.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Only the guard and setup can raise what lands here.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // The serialized Result becomes the response body whichever branch ran.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Records the exact reply sent back.
            log.Debug("删除生产退料单返回值：" + str);
            return result;
        }
        #endregion

        #region 获取委外订单
        /// <summary>
        /// 获取委外订单
        /// </summary>
        /// <param name="JsonData">获取委外订单</param>
        /// <returns></returns>
        [Route("api/OutsourcingOrder/Get"), HttpPost]
        public HttpResponseMessage GetOutsourcingOrder([FromBody] object JsonData)
        {
            // A query endpoint declared as POST, so the conditions arrive in the body as a JSON
            // array of LANTAVIAOutsourcingOrder items rather than in the URL. The flow otherwise
            // matches the create handlers, with a non-blank result meaning success.
            log.Info("接口：api/OutsourcingOrder/Get");
            log.Info("获取委外订单传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // Even a query needs a non-empty array: [] is refused with 请传入参数 before Get is
                // called.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingOrder> list = new List<LANTAVIAOutsourcingOrder>();
                        try
                        {
                            // Each array item is read as a LANTAVIAOutsourcingOrder; a bare object
                            // fails here and is reported as JSON格式不正确！.
                            list = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingOrder>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OutsourcingOrder outsourcingOrder = new OutsourcingOrder();
                        // Get returns its result as one string. That string is placed in Data as
                        // it is, so serializing r writes it as a quoted JSON string inside the
                        // reply, and a caller wanting structured data must parse Data a second
                        // time.
                        string a = outsourcingOrder.Get(list);
                        // A blank result is reported as failure with that blank value as Message,
                        // so in the reply a blank result and a failure differ only by the empty
                        // Message.
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Catches backend exceptions and the rethrown parse error, turning both
                        // into Success false with the exception's message.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions from the guard and setup, since the inner catches
                // handle everything after them.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // Builds the UTF-8 JSON body on every path through the try.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The debug log shows the query reply exactly as sent.
            log.Debug("获取委外订单返回值：" + str);
            return result;
        }
        #endregion

        #region 获取委外订单备料表
        /// <summary>
        /// 获取委外订单备料表
        /// </summary>
        /// <param name="JsonData">获取委外订单备料表</param>
        /// <returns></returns>
        [Route("api/OutsourcingOrderPick/Get"), HttpPost]
        public HttpResponseMessage GetOutsourcingOrderPick([FromBody] object JsonData)
        {
            // Same query flow as the order endpoint, for LANTAVIAOutsourcingOrderPick items
            // handled by OutsourcingOrderPick.
            log.Info("接口：api/OutsourcingOrderPick/Get");
            log.Info("获取委外订单备料表传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // A missing body, blank text or [] stops here with 请传入参数, and no backend object is
                // created.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingOrderPick> list = new List<LANTAVIAOutsourcingOrderPick>();
                        try
                        {
                            // The body is a JSON array of LANTAVIAOutsourcingOrderPick items, which are
                            // the query conditions for the material list.
                            list = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingOrderPick>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            // A body that is not an array of that type fails on the line above.
                            // The log keeps the full exception, while the caller sees only
                            // JSON格式不正确！.
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OutsourcingOrderPick outsourcingOrderPick = new OutsourcingOrderPick();
                        // As in the order query, Data gets the raw returned string without any
                        // parsing.
                        string a = outsourcingOrderPick.Get(list);
                        // For example, a return of "" gives Success false with Message "", and any
                        // other text gives Success true with that text in Data.
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Exceptions thrown by OutsourcingOrderPick.Get surface to the caller only
                        // as their message.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // The outer catch guards only the steps before the inner try.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // Sets the reply body whichever branch ran.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Logged after the body is built, so it matches the reply.
            log.Debug("获取委外订单备料表返回值：" + str);
            return result;
        }
        #endregion

        #region 获取委外发料单
        /// <summary>
        /// 获取委外发料单
        /// </summary>
        /// <param name="JsonData">获取委外发料单</param>
        /// <returns></returns>
        [Route("api/OutsourcingIssueDoc/Get"), HttpPost]
        public HttpResponseMessage GetOutsourcingIssueDoc([FromBody] object JsonData)
        {
            // Queries LANTAVIAOutsourcingIssueDoc items through OutsourcingIssueDoc.Get; the same
            // handler type serves the create, approve and delete endpoints that follow.
            log.Info("接口：api/OutsourcingIssueDoc/Get");
            log.Info("获取委外发料传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // An empty array is refused before parsing, just as in the other handlers.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingIssueDoc> list = new List<LANTAVIAOutsourcingIssueDoc>();
                        try
                        {
                            // Queries, creation, approval and deletion of subcontract issue slips
                            // all take the same LANTAVIAOutsourcingIssueDoc list shape.
                            list = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingIssueDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OutsourcingIssueDoc outsourcingIssueDoc = new OutsourcingIssueDoc();
                        // A non-blank result from Get becomes Data; the string is neither parsed
                        // nor checked here.
                        string a = outsourcingIssueDoc.Get(list);
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Exceptions from Get become Success false carrying the exception's
                        // message.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Covers only failures in the guard and setup.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // The reply body is built here on every path.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Records the query reply exactly as sent.
            log.Debug("获取委外发料返回值：" + str);
            return result;
        }
        #endregion

        #region 创建委外发料单
        /// <summary>
        /// 创建委外发料单
        /// </summary>
        /// <param name="JsonData">创建委外发料单</param>
        /// <returns></returns>
        [Route("api/OutsourcingIssueDoc/Create"), HttpPost]
        public HttpResponseMessage CreateOutsourcingIssueDoc([FromBody] object JsonData)
        {
            // Creates issue slips from a LANTAVIAOutsourcingIssueDoc array. Unlike approve and
            // delete, a non-blank return here means success.
            log.Info("接口：api/OutsourcingIssueDoc/Create");
            log.Info("创建委外发料单传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // A request without items is refused before any backend work starts.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingIssueDoc> list = new List<LANTAVIAOutsourcingIssueDoc>();
                        try
                        {
                            list = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingIssueDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OutsourcingIssueDoc outsourcingIssueDoc = new OutsourcingIssueDoc();
                        // The non-blank return is passed to the caller unexamined as Data with
                        // Success true; only a blank return is reported as failure, with that
                        // blank value as Message.
                        string a = outsourcingIssueDoc.CreateOutsourcingIssueDoc(list);
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Exceptions thrown during creation reach the caller as Success false with
                        // their message.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Catches only exceptions raised before the inner try.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // Serializes r into the response whichever branch ran.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The logged text is the exact reply.
            log.Debug("创建委外发料单返回值：" + str);
            return result;
        }
        #endregion

        #region 审核委外发料单
        /// <summary>
        /// 审核委外发料单
        /// </summary>
        /// <param name="JsonData">委外发料单（补料）</param>
        /// <returns></returns>
        [Route("api/OutsourcingIssueDoc/Approve"), HttpPost]
        public HttpResponseMessage ApproveOutsourcingIssueDoc([FromBody] object JsonData)
        {
            // Approves LANTAVIAOutsourcingIssueDoc items with the blank-means-success rule, like
            // the production approve handler.
            log.Info("接口：api/OutsourcingIssueDoc/Approve");
            log.Info("审核委外发料单传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // [] is refused here, so Approve is not called on an empty list through this
                // route.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingIssueDoc> list = new List<LANTAVIAOutsourcingIssueDoc>();
                        try
                        {
                            list = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingIssueDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OutsourcingIssueDoc outsourcingIssueDoc = new OutsourcingIssueDoc();
                        // A blank return from Approve is success and carries no Data; any text is
                        // the failure reason, sent back as Message.
                        string a = outsourcingIssueDoc.Approve(list);
                        if (string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Exceptions from Approve and the rethrown parse error both end here.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Catches only exceptions raised before the inner try.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // Builds the JSON reply on every path.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The debug entry mirrors the reply.
            log.Debug("审核委外发料单返回值：" + str);
            return result;
        }
        #endregion

        #region 删除委外发料单
        /// <summary>
        /// 删除委外发料单
        /// </summary>
        /// <param name="JsonData">委外发料单（补料）</param>
        /// <returns></returns>
        [Route("api/OutsourcingIssueDoc/Delete"), HttpPost]
        public HttpResponseMessage DeleteOutsourcingIssueDoc([FromBody] object JsonData)
        {
            // Deletes LANTAVIAOutsourcingIssueDoc items, reading the result with the same
            // blank-means-success rule as approval.
            log.Info("接口：api/OutsourcingIssueDoc/Delete");
            log.Info("删除委外发料单传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // Missing, blank or [] input is refused here without calling Delete.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingIssueDoc> list = new List<LANTAVIAOutsourcingIssueDoc>();
                        try
                        {
                            list = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingIssueDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OutsourcingIssueDoc outsourcingIssueDoc = new OutsourcingIssueDoc();
                        // The whole list is passed in one call and one string comes back, so the
                        // reply holds a single outcome for all items.
                        string a = outsourcingIssueDoc.Delete(list);
                        // "" gives Success true with 接口调用成功！; any text becomes Message with
                        // Success false.
                        if (string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Backend exceptions reach the caller only as their message.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Catches only exceptions raised before the inner try.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // The serialized Result becomes the body whichever branch ran.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Records the exact reply.
            log.Debug("删除委外发料单返回值：" + str);
            return result;
        }
        #endregion


        #region 获取委外退料单
        /// <summary>
        /// 获取委外退料单
        /// </summary>
        /// <param name="JsonData">获取委外退料单</param>
        /// <returns></returns>
        [Route("api/OutsourcingIssueDoNegative/Get"), HttpPost]
        public HttpResponseMessage GetOutsourcingIssueDoNegative([FromBody] object JsonData)
        {
            // The route prefix is OutsourcingIssueDoNegative exactly as written here, and clients
            // must use that spelling for the return-slip endpoints below.
            log.Info("接口：api/OutsourcingIssueDoNegative/Get");
            log.Info("获取委外退料传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // An empty array is refused with 请传入参数 before any parsing.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // Return slips reuse the LANTAVIAOutsourcingIssueDoc entity. The type of the
                        // handler object, not the JSON shape, decides that this is a return.
                        List<Entity.LANTAVIAOutsourcingIssueDoc> list = new List<LANTAVIAOutsourcingIssueDoc>();
                        try
                        {
                            list = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingIssueDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OutsourcingIssueDoNegative outsourcingIssueDoNegative = new OutsourcingIssueDoNegative();
                        // Get returns the query result as a string; when it is non-blank it is
                        // sent back unchanged in Data.
                        string a = outsourcingIssueDoNegative.Get(list);
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Exceptions from the return-slip query become Success false with their
                        // message.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Catches only exceptions raised before the inner try.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // Builds the UTF-8 JSON body on every path.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The logged text is the reply as sent.
            log.Debug("获取委外退料返回值：" + str);
            return result;
        }
        #endregion

        #region 创建委外退料单
        /// <summary>
        /// 创建委外退料单
        /// </summary>
        /// <param name="JsonData">创建委外退料单</param>
        /// <returns></returns>
        [Route("api/OutsourcingIssueDoNegative/Create"), HttpPost]
        public HttpResponseMessage CreateOutsourcingIssueDoNegative([FromBody] object JsonData)
        {
            // Creates return slips from the same LANTAVIAOutsourcingIssueDoc array shape, with a
            // non-blank return meaning success.
            log.Info("接口：api/OutsourcingIssueDoNegative/Create");
            log.Info("创建委外退料传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // Refuses a missing body, blank text or [] before calling the backend.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingIssueDoc> list = new List<LANTAVIAOutsourcingIssueDoc>();
                        try
                        {
                            list = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingIssueDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            throw new Exception(r.Message);
                        }
                        OutsourcingIssueDoNegative outsourcingIssueDoNegative = new OutsourcingIssueDoNegative();
                        // The whole list goes to CreateOutsourcingIssueDoNegative in one call, and
                        // its single returned string decides the outcome.
                        string a = outsourcingIssueDoNegative.CreateOutsourcingIssueDoNegative(list);
                        // Non-blank text becomes Data with Success true; a blank return gives
                        // Success false with that blank value as Message.
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                            r.Data = a;
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Exceptions thrown during creation end here as Success false.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Catches only exceptions raised before the inner try.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // Sets the reply body whichever branch ran.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The debug entry mirrors the reply.
            log.Debug("创建委外退料返回值：" + str);
            return result;
        }
        #endregion

        #region 审核委外退料单
        /// <summary>
        /// 审核委外退料单
        /// </summary>
        /// <param name="JsonData">委外退料单（补料）</param>
        /// <returns></returns>
        [Route("api/OutsourcingIssueDoNegative/Approve"), HttpPost]
        public HttpResponseMessage ApproveOutsourcingIssueDoNegative([FromBody] object JsonData)
        {
            // Approves return slips from a LANTAVIAOutsourcingIssueDoc array, following the same
            // steps as the issue-slip approve handler.
            log.Info("接口：api/OutsourcingIssueDoNegative/Approve");
            log.Info("审核委外退料传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Result r = new Result();
            string str = string.Empty;
            try
            {
                // [] is refused here, so Approve is not called on an empty list.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingIssueDoc> list = new List<LANTAVIAOutsourcingIssueDoc>();
                        try
                        {
                            list = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingIssueDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            r.Success = false;
                            r.Message = "JSON格式不正确！";
                            // The rethrow is caught just below, which sets the same JSON格式不正确！
                            // message into r.
                            throw new Exception(r.Message);
                        }
                        OutsourcingIssueDoNegative outsourcingIssueDoNegative = new OutsourcingIssueDoNegative();
                        // An empty return is success, and any text is the error message; no Data
                        // is set on the reply.
                        string a = outsourcingIssueDoNegative.Approve(list);
                        if (string.IsNullOrWhiteSpace(a))
                        {
                            r.Success = true;
                            r.Message = "接口调用成功！";
                        }
                        else
                        {
                            r.Success = false;
                            r.Message = a;
                        }
                    }
                    catch (Exception se)
                    {
                        // Backend exceptions become Success false with only their message in the
                        // reply.
                        log.Error("调用后台失败：" + se.ToString());
                        r.Success = false;
                        r.Message = se.Message;
                    }
                }
                else
                {
                    r.Success = false;
                    r.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Catches only exceptions raised before the inner try.
                log.Error("参数检验失败：" + ex.ToString());
                r.Success = false;
                r.Message = ex.Message;
            }
            finally
            {
                // The reply body is set whichever branch ran.
                str = JsonConvert.SerializeObject(r);
                result.Content = new StringContent(str, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Records the reply exactly as sent.
            log.Debug("审核委外退料返回值：" + str);
            return result;
        }
        #endregion

    }
}
