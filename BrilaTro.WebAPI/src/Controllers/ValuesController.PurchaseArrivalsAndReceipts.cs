/*
 * Exposes HTTP POST endpoints on the ValuesController partial class for purchase arrival slips,
 * rejection slips (including an outsourced variant) and purchase receipts, each forwarding a JSON
 * array to a data-layer object from BrilaTro.DataProject. Every action follows the same path: log
 * the raw body, turn away a missing, blank or empty-array body, deserialize it with Json.NET into
 * a list of the matching entity type, create a fresh data-layer object, call one method on it, and
 * map its string result onto a Result. The actions differ in the entity type, the method called,
 * and which string counts as success: some treat an empty string as success and others a non-empty
 * one. Only the logger is used across requests, and every outcome, exceptions included, is
 * serialized into a UTF-8 JSON body in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using BrilaTro.DataProject;
using log4net;
using BrilaTro.WebAPI;

using Newtonsoft.Json;
using System.Text;
using BrilaTro.Entity;

namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        /// <summary>
        /// 审核到货单
        /// </summary>
        /// <param name="JsonData">此到货单发票是完整的，一个物料可能会有多次到货</param>
        /// <returns>MsgContent:审核成功时代表单号</returns>
        [Route("api/CreatePOArrive/Approve")]
        [HttpPost]
        public HttpResponseMessage Approve([FromBody] object JsonData)
        {
            // Approves arrival slips by passing ICSPOArrive entries to CreatePOArrive.Approve. The
            // route and raw body are logged before any check, so even rejected or unparseable
            // requests leave a trace; a null body logs as just the prefix, because concatenating
            // null adds nothing.
            log.Info("接口：api/CreatePOArrive/Approve");
            log.Info("审核到货单传入值：" + JsonData);
            // A new HttpResponseMessage starts with status 200 OK and nothing below changes it, so
            // every outcome, failures included, reaches the caller as 200 and only the Success
            // flag in the JSON body tells them apart.
            HttpResponseMessage strreturn = new HttpResponseMessage();
            // result collects Success, Message and, for some endpoints, Data as control moves
            // through the branches; the finally block serializes whatever state it holds when the
            // try is left.
            Result result = new Result();
            // json_result is declared before the try so the finally block can fill it and the
            // Debug log after the finally can still read it.
            string json_result = string.Empty;
            try
            {
                // The guard turns away three kinds of input with the parameter-missing message: no
                // body at all, a body whose text is blank, and a body that prints as exactly "[]",
                // so an empty array never reaches the data layer.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    // The inner try sends both deserialization failures and data-layer exceptions
                    // to one catch, which copies the exception's message into the response; the
                    // outer catch only sees what is thrown outside this block.
                    try
                    {
                        //反序列化
                        List<ICSPOArrive> modifyData = new List<ICSPOArrive>();

                        try
                        {
                            // The body must be a JSON array; a single object such as
                            // {"BillNo":"A1"} makes Json.NET throw because it cannot fill a List
                            // from an object, and that lands in the catch below.
                            modifyData = JsonConvert.DeserializeObject<List<ICSPOArrive>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            // Throwing a new exception that carries the fixed format message moves
                            // control to the inner catch, which logs it again and copies that same
                            // message into result.Message, so the caller sees the format error
                            // while Json.NET's details appear only in the log.
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        // A new data-layer instance is created for each request, so this
                        // controller carries no state from one call into the next.
                        BrilaTro.DataProject.CreatePOArrive cso = new BrilaTro.DataProject.CreatePOArrive();

                        // For arrival-slip approval, a null, empty or whitespace return means
                        // success. If it returns any text, for example "x", the caller gets
                        // Success false and the generic failure message, and "x" itself is not
                        // passed back.
                        string da = cso.Approve(modifyData);

                        if (string.IsNullOrWhiteSpace(da))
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
                        // Any exception from deserialization or from the data layer ends here; its
                        // message goes to the caller and the full exception text, stack trace
                        // included, only to the error log.
                        log.Error("调用后台失败：" + ex.ToString());

                        result.Success = false;
                        result.Message = ex.Message;

                    }
                }
                else
                {
                    // This message is set directly rather than through an exception, so an empty
                    // request writes nothing to the error log, only the Info lines at entry.
                    result.Success = false;
                    result.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Reached only when something throws inside the outer try but outside the inner
                // one, such as while the guard is evaluated; it sets the same failure fields as
                // the inner catch but logs under the parameter-check label.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                // Because this runs in finally, the response always carries JSON content whichever
                // branch or catch ran, so the caller never receives an empty body from this
                // action.
                json_result = JsonConvert.SerializeObject(result);
                // StringContent with this encoding and media type sets the Content-Type header to
                // application/json with a UTF-8 charset, which keeps the non-ASCII messages intact
                // for the caller.
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // The serialized result is logged at Debug level, so it only appears when that level
            // is enabled, while the request itself was logged at Info.
            log.Debug("审核到货单返回值：" + json_result);

            return strreturn;
        }

        /// <summary>
        /// 删除到货单
        /// </summary>
        [Route("api/CreatePOArrive/Delete")]
        [HttpPost]
        public HttpResponseMessage Delete([FromBody] object JsonData)
        {
            // Deletes arrival slips by the same flow as Approve, with the deserialized list handed
            // to CreatePOArrive.Delete instead.
            log.Info("接口：api/CreatePOArrive/Delete");
            log.Info("删除到货单传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();
            Result result = new Result();
            string json_result = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    try
                    {
                        //反序列化
                        List<ICSPOArrive> modifyData = new List<ICSPOArrive>();

                        try
                        {
                            // Each array element becomes one ICSPOArrive, the same entity the
                            // approval route uses, so a body built for approval has the shape this
                            // route expects.
                            modifyData = JsonConvert.DeserializeObject<List<ICSPOArrive>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        BrilaTro.DataProject.CreatePOArrive cso = new BrilaTro.DataProject.CreatePOArrive();

                        // As with arrival-slip approval, a null, empty or whitespace string from
                        // Delete means success; any other text becomes the generic failure message
                        // and is not returned.
                        string da = cso.Delete(modifyData);

                        if (string.IsNullOrWhiteSpace(da))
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
                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除到货单返回值：" + json_result);
            return strreturn;
        }

        /// <summary>
        /// 获取拒收单号
        /// </summary>
        /// <param name="JsonData">
        /// 主表：CreateTime--创建时间（要求传入当前日期格式如：2022-07-10）
        ///  明细表：BillNo--核销单号(本地库的到货单号)
        ///                             cInvCode--存货编码（本地库的存货编码）
        ///                            受订量---IRcvQuantity（IRcvQuantity*物料换算率+受订量=本次入库到货的量；删单时IRcvQuantity传要删除的量即可）
        ///                                         受订量    + 物料换算率       = 实收量（IQty）
        ///                             30     +           20               =    50
        /// </param>
        /// <returns>MsgContent:有值时代表拒收单单号</returns>
        [Route("api/CreatePuArrivalVouch/Get")]
        [HttpPost]
        public HttpResponseMessage GetPuArrivalVouch([FromBody] object JsonData)
        {
            // Fetches rejection-slip numbers by passing ICSPUArrivalVouch entries to
            // CreatePuArrivalVouch.Get; the same entity type serves the create, approve and delete
            // routes for rejection slips.
            log.Info("接口：api/CreatePuArrivalVouch/Get");
            log.Info("获取拒收单传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();
            Result result = new Result();
            string json_result = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    try
                    {
                        //反序列化
                        List<ICSPUArrivalVouch> modifyData = new List<ICSPUArrivalVouch>();

                        try
                        {
                            // The whole list goes to Get in a single call, so a body with several
                            // entries yields one string for all of them.
                            modifyData = JsonConvert.DeserializeObject<List<ICSPUArrivalVouch>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        BrilaTro.DataProject.CreatePuArrivalVouch create = new BrilaTro.DataProject.CreatePuArrivalVouch();

                        // Success here is any string with at least one character, so even
                        // whitespace-only text counts, unlike the whitespace-aware checks in other
                        // actions; that string is returned to the caller as Data.
                        string da = create.Get(modifyData);

                        // If Get returned null, reading Length would raise a
                        // NullReferenceException, which the inner catch reports with that
                        // exception's message.
                        if (da.Length > 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = da;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = "接口调用失败";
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
            {
                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取拒收单返回值：" + json_result);
            return strreturn;
        }

        /// <summary>
        /// 创建拒收单
        /// </summary>
        /// <param name="JsonData">JsonData"[{CreateTime:创建时间（确认要的是当前时间格式2022-07-10）,
        /// Title:""摘要(单据经手人的名字方便单据处理  ---  ”系统传过来的单据经手人“)
        ///    detailsList｛
        ///    BillNo:本地库的出入库单的单号
        ///    cInvCode:本地库料号
        ///    ROW_NO：项次
        ///    IRcvQuantity:入库量（出库时应该要为负数）
        ///    VouchType2: 单据类型  采购入库：01               委外入库：05               采购退货单：03               委外退货单：07                  销售出库：32               退货入库：07
        ///                            特别提醒：以此字段区分采购或委外，且此字段必须与和上传后台的单号匹配。
        ///    }]"</param>
        [Route("api/CreatePuArrivalVouch/Create")]
        [HttpPost]
        public HttpResponseMessage CreatePuArrivalVouch([FromBody] object JsonData)
        {
            // Creates rejection slips through CreatePuArrivalVouch.CreatePUArrive and returns the
            // string it produces.
            log.Info("接口：api/CreatePuArrivalVouch/Create");
            log.Info("创建拒收单传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();

            Result result = new Result();

            string json_result = string.Empty;

            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    try
                    {
                        //反序列化
                        List<ICSPUArrivalVouch> modifyData = new List<ICSPUArrivalVouch>();

                        try
                        {
                            // The detail fields described in the doc comment above have to match
                            // ICSPUArrivalVouch property names for Json.NET to fill them.
                            modifyData = JsonConvert.DeserializeObject<List<ICSPUArrivalVouch>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        BrilaTro.DataProject.CreatePuArrivalVouch cso = new BrilaTro.DataProject.CreatePuArrivalVouch();

                        // A non-blank string is taken as the result of creation and sent back as
                        // Data together with the success message.
                        string da = cso.CreatePUArrive(modifyData);

                        if (!string.IsNullOrWhiteSpace(da))
                        {
                            result.Success = true;
                            result.Data = da;
                            result.Message = "接口调用成功！";

                        }
                        else
                        {
                            // On a null, empty or whitespace return, Success is false and Data
                            // carries that value, but no Message is assigned on this path, so
                            // Message keeps whatever a new Result holds.
                            result.Success = false;
                            result.Data = da;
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
            {

                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建拒收单返回值：" + json_result);
            return strreturn;
        }

        /// <summary>
        /// 创建委外拒收单
        /// </summary>
        [Route("api/CreateWPuArrivalVouch/CreateNew")]
        [HttpPost]
        public HttpResponseMessage CreatePuArrivalVouchNEW([FromBody] object JsonData)
        {
            // Follows the same steps as CreatePuArrivalVouch but deserializes into
            // ICSOPUArrivalVouch and calls CreateWPUArrive on the same data-layer class, so the
            // request body must match that entity's shape.
            log.Info("接口：api/CreateWPuArrivalVouch/CreateNew");
            log.Info("创建委外拒收单传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();

            Result result = new Result();

            string json_result = string.Empty;

            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    try
                    {
                        //反序列化
                        List<ICSOPUArrivalVouch> modifyData = new List<ICSOPUArrivalVouch>();

                        try
                        {
                            // Property names in the body are matched against ICSOPUArrivalVouch,
                            // not ICSPUArrivalVouch; Json.NET ignores unknown names by default, so
                            // a body built for the other create route may deserialize without
                            // error and still leave fields unset.
                            modifyData = JsonConvert.DeserializeObject<List<ICSOPUArrivalVouch>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        BrilaTro.DataProject.CreatePuArrivalVouch cso = new BrilaTro.DataProject.CreatePuArrivalVouch();

                        string da = cso.CreateWPUArrive(modifyData);

                        // The result is mapped as in the non-outsourced create: non-blank text
                        // goes back as Data with the success message, and a blank result gives
                        // failure with no Message.
                        if (!string.IsNullOrWhiteSpace(da))
                        {
                            result.Success = true;
                            result.Data = da;
                            result.Message = "接口调用成功！";

                        }
                        else
                        {
                            result.Success = false;
                            result.Data = da;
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
            {

                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // This closing log line uses the same label as the non-outsourced create, so in the
            // log the two are told apart by the route written at entry.
            log.Debug("创建拒收单返回值：" + json_result);
            return strreturn;
        }

        /// <summary>
        /// 审核拒收单
        /// </summary>
        /// <param name="JsonData">传入拒收单号，返回值无</param>
        /// <returns>返回拒收单数组第一个拒收单号</returns>
        [Route("api/CreatePuArrivalVouch/Approve")]
        [HttpPost]
        public HttpResponseMessage ApprovePuArrivalVouch([FromBody] object JsonData)
        {
            // Approves rejection slips through CreatePuArrivalVouch.Approve; as with arrival-slip
            // approval, an empty result signals success.
            log.Info("接口：api/CreatePuArrivalVouch/Approve");
            log.Info("审核拒收单传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();
            Result result = new Result();
            string json_result = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    try
                    {
                        //反序列化
                        List<ICSPUArrivalVouch> modifyData = new List<ICSPUArrivalVouch>();

                        try
                        {
                            modifyData = JsonConvert.DeserializeObject<List<ICSPUArrivalVouch>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        BrilaTro.DataProject.CreatePuArrivalVouch cso = new BrilaTro.DataProject.CreatePuArrivalVouch();

                        // Only a null, empty or whitespace return counts as success, and Data is
                        // then set to that same blank value; on failure the returned text is not
                        // included in the response.
                        string da = cso.Approve(modifyData);

                        if (string.IsNullOrWhiteSpace(da))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = da;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = "接口调用失败";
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
            {
                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("审核拒收单返回值：" + json_result);

            return strreturn;

        }

        /// <summary>
        /// 删除拒收单
        /// </summary>
        /// <param name="JsonData">返回删除后的新单号</param>
        /// <returns>单号</returns>
        [Route("api/CreatePuArrivalVouch/Delete")]
        [HttpPost]
        public HttpResponseMessage DeletePuArrivalVouch([FromBody] object JsonData)
        {
            // Deletes rejection slips through CreatePuArrivalVouch.Delete, which follows the
            // opposite convention to the arrival-slip Delete: a non-empty string means success and
            // is passed back as Data.
            log.Info("接口：api/CreatePuArrivalVouch/Delete");
            log.Info("删除拒收单传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();
            Result result = new Result();
            string json_result = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    try
                    {
                        //反序列化
                        List<ICSPUArrivalVouch> modifyData = new List<ICSPUArrivalVouch>();

                        try
                        {
                            modifyData = JsonConvert.DeserializeObject<List<ICSPUArrivalVouch>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        BrilaTro.DataProject.CreatePuArrivalVouch cso = new BrilaTro.DataProject.CreatePuArrivalVouch();

                        string da = cso.Delete(modifyData);

                        // Length greater than zero accepts any non-empty text, including
                        // whitespace; a null return would throw here and be reported through the
                        // inner catch.
                        if (da.Length > 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = da;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = "接口调用失败";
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
            {
                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除拒收单返回值：" + json_result);
            return strreturn;
        }


        /// <summary>
        /// 获取采购入库单
        /// </summary>
        /// <param name="JsonData">输入采购入库单号例如：获取采购入库单1（一次传输一条）</param>
        /// <returns>JSON格式的采购入库单返回给钉钉</returns>
        [Route("api/PurchaseReceiveDoc/Get")]
        [HttpPost]
        public HttpResponseMessage GetRdRecord01([FromBody] object JsonData)
        {
            // Looks up purchase receipts by passing LANTAVIAPurchaseReceiveDoc entries to
            // PurchaseReceiveDoc.Get and returns its string as Data.
            log.Info("接口：api/PurchaseReceiveDoc/Get");
            log.Info("获取采购入库单传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();
            Result result = new Result();
            string json_result = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    try
                    {
                        //反序列化
                        List<LANTAVIAPurchaseReceiveDoc> modifyData = new List<LANTAVIAPurchaseReceiveDoc>();

                        try
                        {
                            //反序列化
                            modifyData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }


                        // The controller does not limit how many entries the list holds; the whole
                        // list goes to Get in one call.
                        BrilaTro.DataProject.PurchaseReceiveDoc create = new BrilaTro.DataProject.PurchaseReceiveDoc();

                        string vouch = create.Get(modifyData);

                        // This check is whitespace-aware, so a blank result counts as failure,
                        // while a non-blank string, such as serialized receipt data, is returned
                        // unchanged in Data.
                        if (!string.IsNullOrWhiteSpace(vouch))
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = vouch;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = "接口调用失败";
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
            {
                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("获取采购入库单返回值：" + json_result);
            return strreturn;
        }

        /// <summary>
        /// 钉钉Api生成采购入库单信息(源头单据采购订单)
        /// </summary>
        [Route("api/PurchaseReceiveDoc/Create")]
        [HttpPost]
        public HttpResponseMessage CreateRdRecord01([FromBody] object JsonData)
        {
            // Creates purchase receipts from purchase orders by calling CreateRdRecord01sByPO with
            // the same entity type the other receipt routes use.
            log.Info("接口：api/PurchaseReceiveDoc/Create");
            log.Info("创建采购入库单(源头单据采购订单)传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();
            Result result = new Result();
            string json_result = string.Empty;
            try
            {


                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        //反序列化
                        List<LANTAVIAPurchaseReceiveDoc> modifyData = new List<LANTAVIAPurchaseReceiveDoc>();

                        try
                        {
                            //反序列化
                            modifyData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            // This Create endpoint aborts on bad JSON before touching the backend.
                            throw new Exception(result.Message);
                        }

                        BrilaTro.DataProject.PurchaseReceiveDoc create = new BrilaTro.DataProject.PurchaseReceiveDoc();

                        // Non-blank text is returned as Data with the success message; a blank or
                        // null return gives Success false with Data set to it and no Message
                        // assigned, as in the rejection-slip create actions.
                        string vouch = create.CreateRdRecord01sByPO(modifyData);

                        if (!string.IsNullOrWhiteSpace(vouch))
                        {

                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = vouch;


                        }
                        else
                        {
                            result.Success = false;
                            result.Data = vouch;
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
            {
                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建采购入库单(源头单据采购订单)返回值：" + json_result);
            return strreturn;
        }

        /// <summary>
        /// 钉钉Api生成采购入库单信息(源头单据到货单)
        /// </summary>
        [Route("api/PurchaseReceiveDocPOArrive/Create")]
        [HttpPost]
        public HttpResponseMessage CreateRdRecord01ByPOArrive([FromBody] object JsonData)
        {
            // Matches CreateRdRecord01 except that the data layer builds the receipts from arrival
            // slips through CreateRdRecord01sByPOArrive, so callers choose the source document by
            // route rather than by a field in the body.
            log.Info("接口：api/PurchaseReceiveDocPOArrive/Create");
            log.Info("创建采购入库单(源头单据到货单)传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();
            Result result = new Result();
            string json_result = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        //反序列化
                        List<LANTAVIAPurchaseReceiveDoc> modifyData = new List<LANTAVIAPurchaseReceiveDoc>();

                        try
                        {
                            //反序列化
                            modifyData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        BrilaTro.DataProject.PurchaseReceiveDoc create = new BrilaTro.DataProject.PurchaseReceiveDoc();

                        // The result is mapped as in the purchase-order variant: non-blank text is
                        // success and goes into Data, and a blank result is failure without a
                        // Message.
                        string vouch = create.CreateRdRecord01sByPOArrive(modifyData);

                        if (!string.IsNullOrWhiteSpace(vouch))
                        {

                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = vouch;


                        }
                        else
                        {
                            result.Success = false;
                            result.Data = vouch;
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
            {
                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建采购入库单(源头单据到货单)返回值：" + json_result);
            return strreturn;
        }

        /// <summary>
        /// 钉钉审核采购入库单
        /// </summary>
        /// <param name="JsonData"> PT电子签回调时传过来的单号，调用此接口审核采购入库单</param>
        [Route("api/PurchaseReceiveDoc/Approve")]
        [HttpPost]
        public HttpResponseMessage ApproveRdRecord01([FromBody] object JsonData)
        {
            // Approves purchase receipts through PurchaseReceiveDoc.Approve, again with
            // LANTAVIAPurchaseReceiveDoc entries as input.
            log.Info("接口：api/PurchaseReceiveDoc/Approve");
            log.Info("审核采购入库单传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();
            Result result = new Result();
            string json_result = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    try
                    {
                        //反序列化
                        List<LANTAVIAPurchaseReceiveDoc> modifyData = new List<LANTAVIAPurchaseReceiveDoc>();

                        try
                        {
                            //反序列化
                            modifyData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        BrilaTro.DataProject.PurchaseReceiveDoc create = new BrilaTro.DataProject.PurchaseReceiveDoc();

                        string vouch = create.Approve(modifyData);

                        // Unlike the arrival-slip and rejection-slip approvals, this one needs a
                        // non-empty return for success and passes it back as Data; an empty string
                        // gives the generic failure message, and a null one would throw into the
                        // inner catch.
                        if (vouch.Length > 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = vouch;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = "接口调用失败";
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
            {
                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("审核采购入库单返回值：" + json_result);
            return strreturn;
        }

        /// <summary>
        /// 钉钉删除采购入库单
        /// </summary>
        /// <param name="JsonData">返回删除后的新单号</param>
        /// <returns> 新的单号</returns>
        [Route("api/PurchaseReceiveDoc/Delete")]
        [HttpPost]
        public HttpResponseMessage DeleteRdRecord01([FromBody] object JsonData)
        {
            // Deletes purchase receipts through PurchaseReceiveDoc.Delete; here an empty return
            // counts as success, the reverse of the receipt approval route.
            log.Info("接口：api/PurchaseReceiveDoc/Delete");
            log.Info("删除采购入库单传入值：" + JsonData);
            HttpResponseMessage strreturn = new HttpResponseMessage();
            Result result = new Result();
            string json_result = string.Empty;
            try
            {


                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {

                    try
                    {
                        //反序列化
                        List<LANTAVIAPurchaseReceiveDoc> modifyData = new List<LANTAVIAPurchaseReceiveDoc>();

                        try
                        {
                            //反序列化
                            modifyData = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("转换失败：" + ex.ToString());
                            result.Success = false;
                            result.Message = "JSON格式不正确！";
                            throw new Exception(result.Message);
                        }

                        BrilaTro.DataProject.PurchaseReceiveDoc create = new BrilaTro.DataProject.PurchaseReceiveDoc();

                        // Delete returns an empty string once the receipts are deleted (it throws
                        // on failure); any other text is reported as failure.
                        string vouch = create.Delete(modifyData);

                        // Length equal to zero means whitespace-only text is failure on this
                        // route, and on success Data is set to the empty string; a null return
                        // would throw here and be reported by the inner catch.
                        if (vouch.Length == 0)
                        {
                            result.Success = true;
                            result.Message = "接口调用成功！";
                            result.Data = vouch;
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = "接口调用失败";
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

                // Same handling as the other actions: only exceptions thrown outside the inner try
                // reach here, and they are still reported in a 200 response with Success false.
                log.Error("参数检验失败：" + ex.ToString());
                result.Success = false;
                result.Message = ex.Message;
            }
            finally
            {
                json_result = JsonConvert.SerializeObject(result);
                strreturn.Content = new StringContent(json_result, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("删除采购入库单返回值：" + json_result);
            return strreturn;
        }
    }
}
