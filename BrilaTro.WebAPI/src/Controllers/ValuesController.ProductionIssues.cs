/*
 * Exposes HTTP POST endpoints that each take a JSON array of one of three entity types
 * (LANTAVIAMaterialAppVouch, LANTAVIARdrecord11 or ICSMOIssueDocNegative) and pass it to a method
 * on a handler from BrilaTro.DataProject. Every endpoint follows the same path: log the raw body,
 * reject a missing or "[]" body, deserialize into a list, call one handler method, map its string
 * result into a Result, and serialize that Result into a UTF-8 JSON response. Handlers are created
 * anew for each request, so the endpoints share no state apart from the class-level log. Two
 * result conventions are used: most endpoints treat a non-blank handler string as success and
 * return it as Data, while Approve and Delete treat a blank string as success and any text as the
 * error message. Failures never surface as HTTP errors; they come back as Success false inside a
 * normal response body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using BrilaTro.DataProject;
using BrilaTro.Entity;
using Newtonsoft.Json;

namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        #region 材料入库
        /// <summary>
        /// 材料入库
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueApplyDoc/Get")]
        [HttpPost]
        public HttpResponseMessage GetMOIssueApplyDoc([FromBody] object JsonData)
        {
            // Logging happens before the try block, so every request is recorded even when the
            // checks below reject it; the body is logged through its ToString form.
            log.Info("接口：api/MOIssueApplyDoc/Get");
            log.Info("创建入库单传入值：" + JsonData);
            // A new HttpResponseMessage starts with status 200 OK and the method never changes it,
            // so every outcome, failures included, reaches the client as HTTP 200, and callers
            // must read Success in the JSON body to tell them apart.
            HttpResponseMessage resMsg = new HttpResponseMessage();
            // res gathers Success, Message and Data along whichever path runs, and it is the only
            // thing serialized into the response in the finally block.
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                // A null body, blank text, or text exactly equal to "[]" goes to the else branch
                // with the parameter-missing message; for example, posting [] gives Success false
                // without the handler ever being called. Only this exact text is caught, so an
                // empty array whose text has any other form gets through to deserialization as a
                // zero-length list.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The empty list is only a placeholder: deserialization replaces it, and
                        // if deserialization throws, the rethrow skips the handler, so the
                        // placeholder never reaches it.
                        List<LANTAVIAMaterialAppVouch> LANTAVIAMaterialAppVouch = new List<LANTAVIAMaterialAppVouch>();
                        try
                        {

                            // Deserialization expects a JSON array of LANTAVIAMaterialAppVouch objects.
                            // A single object, not wrapped in an array, makes this throw.
                            LANTAVIAMaterialAppVouch = JsonConvert.DeserializeObject<List<LANTAVIAMaterialAppVouch>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            // The full exception, with its position details, is logged here
                            // because the exception thrown below carries only the fixed format
                            // message.
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            // The new exception is caught by the middle catch, which logs again
                            // and copies this same fixed text into res.Message, so a malformed
                            // body gives two error log entries but one client message.
                            throw new Exception(res.Message);
                        }

                        // A new handler per request; nothing from earlier calls is kept by this
                        // method.
                        var MOIssueApplyDoc_Handler = new MOIssueApplyDoc();
                        string msgResult = MOIssueApplyDoc_Handler.Get(LANTAVIAMaterialAppVouch);
                        // A non-blank handler string means success and is returned unchanged as
                        // Data; because Data is a string, any JSON it holds appears as an escaped
                        // string inside the response JSON.
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            // A null, empty or whitespace result is reported as failure, and
                            // Message carries that same blank value, so the client gets Success
                            // false with no explanatory text.
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // This catch absorbs both the rethrown conversion failure and any
                        // exception raised by the handler; the exception's own Message is what the
                        // client sees.
                        log.Error("调用后台失败：" + ex.ToString());
                        res.Success = false;
                        res.Message = ex.Message;
                    }


                }
                else
                {
                    // Reached only when the guard above rejects the body; the handler and
                    // deserialization are both skipped.
                    res.Success = false;
                    res.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the middle try end up here, which in practice
                // means the guard's ToString calls, since everything inside is already absorbed by
                // the catch above.
                log.Error("参数检验失败：" + ex.ToString());
                res.Success = false;
                res.Message = ex.Message;
            }
            finally
            {
                // Serializing in finally means every path, the catches included, ends with a JSON
                // body; Data is only filled on the success branch.
                strRet = JsonConvert.SerializeObject(res);
                // Setting UTF-8 and application/json explicitly keeps the Chinese message text
                // intact for the client.
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Because every exception is caught above, this line runs on every path and logs
            // exactly the JSON that was sent.
            log.Debug("创建入库单返回值：" + strRet);
            return resMsg;
        }
        #endregion

        #region 材料出库
        /// <summary>
        /// 材料出库
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDoc/Get")]
        [HttpPost]
        public HttpResponseMessage GetMOIssueDoc([FromBody] object JsonData)
        {
            // Same flow as api/MOIssueApplyDoc/Get, but the body is read as LANTAVIARdrecord11 and
            // passed to MOIssueDoc.Get.
            log.Info("接口：api/MOIssueDoc/Get");
            log.Info("获取材料出库传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                // A body such as [{}] passes this check and becomes a list with one element whose
                // fields keep their default values.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // This endpoint reads the same LANTAVIARdrecord11 list type as the create,
                        // approve and delete endpoints below. Only the handler method differs.
                        List<LANTAVIARdrecord11> LANTAVIARdrecord11 = new List<LANTAVIARdrecord11>();

                        try
                        {
                            // The whole list goes to the handler in one call; this method does no
                            // per-element check, so properties missing from the JSON arrive as
                            // defaults.
                            LANTAVIARdrecord11 = JsonConvert.DeserializeObject<List<LANTAVIARdrecord11>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // Despite its name, the variable holds an MOIssueDoc; each of the six
                        // MOIssueDoc routes in this class creates its own instance.
                        var MOIssueApplyDoc_Handler = new MOIssueDoc();
                        string msgResult = MOIssueApplyDoc_Handler.Get(LANTAVIARdrecord11);
                        // Same convention as the application endpoint: any non-blank text counts
                        // as success and becomes Data.
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Handler exceptions and the rethrown format failure both land here, and
                        // their text is returned as Message.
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
                // The response body is built here whatever happened above, so Result is the only
                // contract callers receive.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取材料出库返回值：" + strRet);
            return resMsg;
        }
        #endregion
        #region 材料出库（生产订单）
        /// <summary>
        /// 材料出库（生产订单）
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDoc/Create")]
        [HttpPost]
        public HttpResponseMessage CreateMOIssueDoc([FromBody] object JsonData)
        {
            // Create route: identical to api/MOIssueDoc/Get except that the list goes to
            // CreateRd11.
            log.Info("接口：api/MOIssueDoc/Create");
            log.Info("创建材料出库(生产订单)传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                // An empty array written as [] is turned away here, so CreateRd11 is never called
                // with that body.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIARdrecord11> LANTAVIARdrecord11 = new List<LANTAVIARdrecord11>();

                        try
                        {
                            // JSON that is not an array of LANTAVIARdrecord11 throws here and is caught
                            // just below.
                            LANTAVIARdrecord11 = JsonConvert.DeserializeObject<List<LANTAVIARdrecord11>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // A fresh MOIssueDoc per call, so nothing from one create request carries
                        // over to the next.
                        var MOIssueApplyDoc_Handler = new MOIssueDoc();
                        // CreateRd11 receives the entire list at once, so how many records one
                        // request produces depends on that method, not on this endpoint.
                        string msgResult = MOIssueApplyDoc_Handler.CreateRd11(LANTAVIARdrecord11);
                        // A non-blank string returned by CreateRd11 is treated as success and
                        // passed back unchanged in Data.
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // If CreateRd11 throws partway through, its message is returned as
                        // Message; this endpoint does nothing to undo work the handler had already
                        // done.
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
                // Serialization runs even after a failed create, so the caller always gets a
                // Result to inspect.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建材料出库(生产订单)返回值：" + strRet);
            return resMsg;
        }
        #endregion
        #region 材料出库（生产订单）---电讯
        /// <summary>
        /// 材料出库（生产订单）---电讯
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDoc/CreateDX")]
        [HttpPost]
        public HttpResponseMessage CreateMOIssueDocDX([FromBody] object JsonData)
        {
            // Log entries for this endpoint carry the path text written here, which differs from
            // the route attribute api/MOIssueDoc/CreateDX, so logs must be searched by this text.
            log.Info("接口：api/MOIssueDocDX/Create");
            // The input log text is the same as for the plain create route, so DX and non-DX
            // requests are told apart in the logs only by the line above.
            log.Info("创建材料出库(生产订单)传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIARdrecord11> LANTAVIARdrecord11 = new List<LANTAVIARdrecord11>();

                        try
                        {
                            // Same entity type and same failure handling as the plain create
                            // route; only the handler method called below differs.
                            LANTAVIARdrecord11 = JsonConvert.DeserializeObject<List<LANTAVIARdrecord11>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // Another fresh MOIssueDoc, the same handler class as the non-DX create
                        // route.
                        var MOIssueApplyDoc_Handler = new MOIssueDoc();
                        // CreateRd11DX receives the list; this is the only line in which this
                        // endpoint differs from CreateMOIssueDoc.
                        string msgResult = MOIssueApplyDoc_Handler.CreateRd11DX(LANTAVIARdrecord11);
                        // Success still means a non-blank return, so CreateRd11DX reports success
                        // through any non-blank text and failure through a blank one.
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from CreateRd11DX come back to the client as Message with
                        // Success false.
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
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The return log text is also shared with the plain create route.
            log.Debug("创建材料出库(生产订单)返回值：" + strRet);
            return resMsg;
        }
        #endregion

        #region 材料出库（领料申请）
        /// <summary>
        /// 材料出库（领料申请）
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDocByPU/Create")]
        [HttpPost]
        public HttpResponseMessage CreateMOIssueDocBYPU([FromBody] object JsonData)
        {
            // Route for issuing against a material application; the body is still a
            // LANTAVIARdrecord11 array.
            log.Info("接口：api/MOIssueDocByPU/Create");
            log.Info("创建材料出库(领料申请)传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                // The same emptiness rules apply here as on the other routes.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIARdrecord11> LANTAVIARdrecord11 = new List<LANTAVIARdrecord11>();

                        try
                        {
                            // The issue-by-application route reads LANTAVIARdrecord11 as well, not
                            // LANTAVIAMaterialAppVouch, and hands it to MaterialAppVouchs.
                            LANTAVIARdrecord11 = JsonConvert.DeserializeObject<List<LANTAVIARdrecord11>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // A new MOIssueDoc instance, the same class used by the Get, Create,
                        // Approve and Delete routes.
                        var MOIssueApplyDoc_Handler = new MOIssueDoc();
                        // MaterialAppVouchs receives the whole list; its non-blank return becomes
                        // Data.
                        string msgResult = MOIssueApplyDoc_Handler.MaterialAppVouchs(LANTAVIARdrecord11);
                        // Example: a return of "abc" gives Success true and Data "abc"; a return
                        // of "" gives Success false with Message "".
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception from MaterialAppVouchs is logged in full, and only its
                        // Message reaches the client.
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
                // The Result is serialized in finally, so even an exception thrown by
                // MaterialAppVouchs still yields a JSON body.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建材料出库(领料申请)返回值：" + strRet);
            return resMsg;
        }
        #endregion
        #region 材料出库审核
        /// <summary>
        /// 材料出库审核
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDoc/Approve")]
        [HttpPost]
        public HttpResponseMessage ApproveMOIssueDoc([FromBody] object JsonData)
        {
            // Approval route: the same input handling, but the result convention used below is the
            // reverse of the Get and Create routes.
            log.Info("接口：api/MOIssueDoc/Approve");
            log.Info("审核材料出库(生产订单)传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                // A body of [] is refused here before Approve is called.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIARdrecord11> LANTAVIARdrecord11 = new List<LANTAVIARdrecord11>();

                        try
                        {
                            // Approve receives the same LANTAVIARdrecord11 list shape as the
                            // create routes.
                            LANTAVIARdrecord11 = JsonConvert.DeserializeObject<List<LANTAVIARdrecord11>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }
                        var MOIssueApplyDoc_Handler = new MOIssueDoc();
                        // A fresh MOIssueDoc is used for approval as well.
                        string msgResult = MOIssueApplyDoc_Handler.Approve(LANTAVIARdrecord11);
                        // Here a blank return means success and any text is treated as an error
                        // message; for example, "" gives Success true, while "x" gives Success
                        // false with Message "x".
                        if (string.IsNullOrWhiteSpace(msgResult))
                        {
                            // Data is never assigned in this method, so a successful approval
                            // returns only Success and Message.
                            res.Success = true;
                            res.Message = "接口调用成功！";

                        }
                        else
                        {
                            // The handler's non-blank text is passed through as the failure
                            // message unchanged.
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception from Approve takes the same path as a non-blank return:
                        // Success false, with the exception text as Message.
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
                // Serialization in finally covers the approval outcome and every failure path
                // alike.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("审核材料出库(生产订单)返回值：" + strRet);
            return resMsg;
        }
        #endregion
        #region 删除材料出库
        /// <summary>
        /// 删除材料出库(备料表)
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDoc/Delete")]
        [HttpPost]
        public HttpResponseMessage DeleteMOIssueDoc([FromBody] object JsonData)
        {
            // Delete route: the same LANTAVIARdrecord11 input, and the blank-means-success
            // convention also used by Approve.
            log.Info("接口：api/MOIssueDoc/Delete");
            log.Info("删除材料出库(备料表)传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                // [] and blank bodies are rejected here, so Delete is never called with them.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIARdrecord11> LANTAVIARdrecord11 = new List<LANTAVIARdrecord11>();

                        try
                        {
                            LANTAVIARdrecord11 = JsonConvert.DeserializeObject<List<LANTAVIARdrecord11>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // A fresh MOIssueDoc instance for each delete request.
                        var MOIssueApplyDoc_Handler = new MOIssueDoc();
                        // Delete receives every record in the list in one call.
                        string msgResult = MOIssueApplyDoc_Handler.Delete(LANTAVIARdrecord11);
                        // Blank means success, as with Approve; any text Delete returns is treated
                        // as the error.
                        if (string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            // On success Data receives the blank result, so it holds null, empty
                            // or whitespace text rather than content.
                            res.Data = msgResult;
                        }
                        else
                        {
                            // A non-blank Delete result goes back as Message, with Success false.
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown by Delete are reported through Message in the same way
                        // as a non-blank return.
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
                // Whatever Delete did, the Result reaches the client through this serialization.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除材料出库(备料表)返回值：" + strRet);
            return resMsg;
        }
        #endregion
        #region 生产退料单
        /// <summary>
        /// 生产退料单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDocNegative/Get")]
        [HttpPost]
        public HttpResponseMessage GetMOIssueDocNegatives([FromBody] object JsonData)
        {
            // Get route for the negative documents; the rest of the flow matches the other Get
            // routes.
            log.Info("接口：api/MOIssueDocNegative/Get");
            log.Info("获取生产退料单传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // ICSMOIssueDocNegative is the list type for this route and the four
                        // routes after it.
                        List<ICSMOIssueDocNegative> ICSMOIssueDocNegative = new List<ICSMOIssueDocNegative>();

                        try
                        {
                            // A single object that is not wrapped in an array fails here and comes
                            // back with the fixed format message.
                            ICSMOIssueDocNegative = JsonConvert.DeserializeObject<List<ICSMOIssueDocNegative>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // MOIssueDocNegatives handles this route and the four after it, with a new
                        // instance each time.
                        var MOIssueDocNegative_Handler = new MOIssueDocNegatives();
                        // Get receives the parsed list; its non-blank string becomes Data.
                        string msgResult = MOIssueDocNegative_Handler.Get(ICSMOIssueDocNegative);
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from MOIssueDocNegatives.Get are returned as Message.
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
                // The response is built here on every path, as on the other routes.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取生产退料单返回值：" + strRet);
            return resMsg;
        }
        #endregion
        #region 创建生产退料单
        /// <summary>
        /// 创建生产退料单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDocNegative/Create")]
        [HttpPost]
        public HttpResponseMessage CreateMOIssueDocNegatives([FromBody] object JsonData)
        {
            // Create route for negative documents, using CreateRd11 on MOIssueDocNegatives.
            log.Info("接口：api/MOIssueDocNegative/Create");
            log.Info("创建生产退料单传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<ICSMOIssueDocNegative> ICSMOIssueDocNegative = new List<ICSMOIssueDocNegative>();

                        try
                        {
                            // The same ICSMOIssueDocNegative array shape as the Get route just
                            // above.
                            ICSMOIssueDocNegative = JsonConvert.DeserializeObject<List<ICSMOIssueDocNegative>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // A new MOIssueDocNegatives instance is created per request.
                        var MOIssueDocNegative_Handler = new MOIssueDocNegatives();
                        // This is CreateRd11 on MOIssueDocNegatives, not the MOIssueDoc method of
                        // the same name; the two take different list types.
                        string msgResult = MOIssueDocNegative_Handler.CreateRd11(ICSMOIssueDocNegative);
                        // Non-blank means success here, unlike the Approve and Delete routes.
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure inside CreateRd11 reaches the client only as exception text in
                        // Message.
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
                // Serialization in finally guarantees a JSON body even after a failed create.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建生产退料单返回值：" + strRet);
            return resMsg;
        }
        #endregion

        #region 创建生产退料单 ---- 电讯
        /// <summary>
        /// 创建生产退料单（电信）
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDocNegativeDX/Create")]
        [HttpPost]
        public HttpResponseMessage CreateMOIssueDocNegativesDX([FromBody] object JsonData)
        {
            // DX variant of the negative create route; requests can be told apart from the plain
            // route in the logs only by this line.
            log.Info("接口：api/MOIssueDocNegativeDX/Create");
            // The input log text is the same as on the plain negative create route and on the
            // DXNEW and supplementary-material routes.
            log.Info("创建生产退料单传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<ICSMOIssueDocNegative> ICSMOIssueDocNegative = new List<ICSMOIssueDocNegative>();

                        try
                        {
                            // The input type and failure handling are unchanged from the plain
                            // negative create route.
                            ICSMOIssueDocNegative = JsonConvert.DeserializeObject<List<ICSMOIssueDocNegative>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // A fresh MOIssueDocNegatives instance for this call.
                        var MOIssueDocNegative_Handler = new MOIssueDocNegatives();
                        // CreateRd11dx, with lowercase dx, is the method on MOIssueDocNegatives;
                        // it is separate from MOIssueDoc.CreateRd11DX.
                        string msgResult = MOIssueDocNegative_Handler.CreateRd11dx(ICSMOIssueDocNegative);
                        // A non-blank return means success and becomes Data.
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions raised by CreateRd11dx are reported through Message.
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
                // The Result for this DX create is serialized here on every path.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建生产退料单返回值：" + strRet);
            return resMsg;
        }
        #endregion
        #region 创建生产退料单 ---- 电讯
        /// <summary>
        /// 创建生产退料单（电信）
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDocNegativeDXNEW/Create")]
        [HttpPost]
        public HttpResponseMessage MOIssueDocNegativeDXNEW([FromBody] object JsonData)
        {
            // Route api/MOIssueDocNegativeDXNEW/Create, handled by a method whose name lacks the
            // Create prefix used by its neighbours.
            log.Info("接口：api/MOIssueDocNegativeDXNEW/Create");
            log.Info("创建生产退料单传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                // The same guard applies: null, blank or "[]" bodies never reach CreateRd11dxNEW.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<ICSMOIssueDocNegative> ICSMOIssueDocNegative = new List<ICSMOIssueDocNegative>();

                        try
                        {
                            // The body is parsed into the same ICSMOIssueDocNegative list as the
                            // two negative create routes above.
                            ICSMOIssueDocNegative = JsonConvert.DeserializeObject<List<ICSMOIssueDocNegative>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // A new MOIssueDocNegatives for each request.
                        var MOIssueDocNegative_Handler = new MOIssueDocNegatives();
                        // CreateRd11dxNEW receives the list; this is the only line that separates
                        // this endpoint from CreateMOIssueDocNegativesDX.
                        string msgResult = MOIssueDocNegative_Handler.CreateRd11dxNEW(ICSMOIssueDocNegative);
                        // Success still depends on a non-blank return, which is passed back as
                        // Data.
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from CreateRd11dxNEW are turned into Success false, with
                        // their text as Message.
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
                // The outcome is serialized into the response here, whatever path was taken.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The return log text is shared with the plain and DX negative create routes, so only
            // the input log path identifies this endpoint.
            log.Debug("创建生产退料单返回值：" + strRet);
            return resMsg;
        }
        #endregion

        #region 创建生产退料单---补料
        /// <summary>
        /// 创建生产退料单---补料
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOIssueDocNegativebl/Create")]
        [HttpPost]
        public HttpResponseMessage CreateMOIssueDocNegativesbl([FromBody] object JsonData)
        {
            // Supplementary-material variant of the negative create route, calling CreateRd11bl.
            log.Info("接口：api/MOIssueDocNegativebl/Create");
            // Unlike the other negative create routes, this input log line names the
            // supplementary-material variant.
            log.Info("创建生产退料单（补料）传入值：" + JsonData);
            HttpResponseMessage resMsg = new HttpResponseMessage();
            Result res = new Result();
            string strRet = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<ICSMOIssueDocNegative> ICSMOIssueDocNegative = new List<ICSMOIssueDocNegative>();

                        try
                        {
                            // The same ICSMOIssueDocNegative array is expected; a single object or
                            // malformed JSON produces the fixed format message.
                            ICSMOIssueDocNegative = JsonConvert.DeserializeObject<List<ICSMOIssueDocNegative>>(JsonData.ToString());

                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            res.Success = false;
                            res.Message = "JSON格式不正确！";
                            throw new Exception(res.Message);
                        }

                        // A fresh MOIssueDocNegatives instance for this request.
                        var MOIssueDocNegative_Handler = new MOIssueDocNegatives();
                        // CreateRd11bl receives the full list; its non-blank return becomes Data.
                        string msgResult = MOIssueDocNegative_Handler.CreateRd11bl(ICSMOIssueDocNegative);
                        // Example: a return of "1" gives Success true and Data "1"; null gives
                        // Success false with Message null.
                        if (!string.IsNullOrWhiteSpace(msgResult))
                        {
                            res.Success = true;
                            res.Message = "接口调用成功！";
                            res.Data = msgResult;
                        }
                        else
                        {
                            res.Success = false;
                            res.Message = msgResult;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from CreateRd11bl come back as Message with Success false.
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
                // The final serialization step, as on every other route in this class.
                strRet = JsonConvert.SerializeObject(res);
                resMsg.Content = new StringContent(strRet, System.Text.Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // This return log text matches the other negative create routes, even though the input
            // log names the supplementary-material variant.
            log.Debug("创建生产退料单返回值：" + strRet);
            return resMsg;
        }
        #endregion
    }
}
