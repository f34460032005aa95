/*
 * Exposes POST endpoints that delete, fetch, create and approve documents through data-layer
 * classes such as PurchaseReceiveDoc, OutsourcingReturnBack, OutsourcingReceiveDocNegative and
 * ManufactureReceiveDoc. Every endpoint runs the same steps: log the raw body, reject a null,
 * blank or literal "[]" body, deserialize it into a list of entities, call one data-layer method,
 * and map its string or bool result onto a Result object. Exceptions raised inside the checks and
 * calls are caught at two levels and turned into Result messages. A finally block always
 * serializes the Result into a UTF-8 JSON body, and the status stays at HttpResponseMessage's
 * default OK, so callers must read Success rather than the status code.
 */
using BrilaTro.DataProject;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;

namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        #region 删除采购入库单
        /// <summary>
        /// Deletes purchase receipts through PurchaseReceiveDoc.Delete. It has no Route attribute,
        /// so the path it answers on comes from the application's route setup; the path written in
        /// the first log line is only text.
        /// </summary>
        [HttpPost]
        //删除采购入库单
        public HttpResponseMessage DeleteOutsourcingReceiveDoc([FromBody] object JsonData)
        {
            // Both input log lines run before any check so the raw body is recorded even when
            // validation or parsing fails later; concatenating a null JsonData logs an empty value
            // instead of throwing.
            log.Info("接口：api/PurchaseReceiveDoc/Delete");
            log.Info("删除采购入库单传入值：" + JsonData);
            // Created with the default OK status; only its Content is set, and only in the finally
            // block, whatever path the method takes.
            HttpResponseMessage result = new HttpResponseMessage();
            // Success, Message and Data are set along the way; whichever branch writes last before
            // finally decides what the caller sees.
            Result resultmodel = new Result();
            // Holds the serialized Result so the same text can be both returned and logged after
            // the finally block.
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                // Rejects a null body, one whose text is empty or whitespace, and one whose text
                // is exactly "[]"; any other text, including a single JSON object, goes on to
                // deserialization. The "[]" test compares text only, so it depends on how the body
                // object prints itself.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        // This empty list never reaches the data layer: deserialization either
                        // assigns the result or the catch below leaves the block.
                        List<LANTAVIAPurchaseReceiveDoc> model = new List<LANTAVIAPurchaseReceiveDoc>();
                        try
                        {
                            // If the text does not parse, the message is set and the catch rethrows it.
                            model = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            // Example: a body of {"a":1} passes the checks above but is an object,
                            // not an array, so List deserialization throws; this catch logs it,
                            // and the rethrown exception lands in the catch further down, which
                            // replies Success false with Message "JSON格式不正确！".
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            // The new exception carries only the fixed message; the original parse
                            // error survives only in the log line above.
                            throw new Exception(resultmodel.Message);
                        }
                        // A new data-layer instance is created for each request.
                        BrilaTro.DataProject.PurchaseReceiveDoc dal = new BrilaTro.DataProject.PurchaseReceiveDoc();
                        // The returned string serves as both the success test and the Data
                        // payload.
                        string B = dal.Delete(model);

                        // Any string of length one or more counts as success, whitespace included,
                        // whereas the Get and Create endpoints here use IsNullOrWhiteSpace. A null
                        // return makes B.Length throw, and the catch below then replies with that
                        // exception's message.
                        if (B.Length > 0)
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                            resultmodel.Data = B;
                        }
                        else
                        {
                            // On failure the data layer's text is not passed back; the caller gets
                            // only a fixed message and no Data.
                            resultmodel.Success = false;
                            resultmodel.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached by the rethrown parse error and by any exception from the data
                        // layer; the exception message becomes the reply message, so data-layer
                        // error text goes straight to the caller.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the inner try, such as from the body checks, land
                // here; parse and data-layer errors are handled by the inner catch first.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // Runs on every path, including after caught exceptions, so every response gets a
                // JSON Result body.
                Temp = JsonConvert.SerializeObject(resultmodel);
                // StringContent with the UTF-8 encoding keeps the Chinese message texts intact and
                // names that charset in the application/json content type.
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            // Replies are logged at Debug while inputs are logged at Info, so replies appear in
            // the log only when its level lets Debug through.
            log.Debug("删除采购入库单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 获取委外采购退货单
        /// <summary>
        /// Passes the posted list to OutsourcingReturnBack.Get and returns its string as Data,
        /// following the same validate, deserialize, call and wrap steps as the other endpoints
        /// here.
        /// </summary>
        [Route("api/OutsourcingReturnBack/Get")]
        [HttpPost]
        /// <summary>
        /// 获取委外采购退货单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        public HttpResponseMessage GETOutsourcingReturnBack([FromBody] object JsonData)
        {
            log.Info("接口：api/OutsourcingReturnBack/Get");
            log.Info("获取委外采购退货单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                // Example: a body of [] stops here with Message "请传入参数", while [{}] passes and is
                // deserialized into a one-element list.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        List<LANTAVIAOutsourcingReturnBack> model = new List<LANTAVIAOutsourcingReturnBack>();
                        try
                        {
                            // A JSON array whose items do not fit the entity's fields can still
                            // throw here and takes the same fixed-message path as a non-array
                            // body.
                            model = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReturnBack>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            // The thrown message equals the one just stored, so the catch below
                            // writes the same text into Message again.
                            throw new Exception(resultmodel.Message);
                        }
                        BrilaTro.DataProject.OutsourcingReturnBack dal = new BrilaTro.DataProject.OutsourcingReturnBack();
                        // The data layer receives the whole list in one call; the endpoint neither
                        // loops over the items nor reads their fields.
                        string B = dal.Get(model);

                        // The rows found come back as Data; an empty or blank string is reported
                        // as failure.
                        if (!String.IsNullOrWhiteSpace(B))
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                            resultmodel.Data = B;
                        }
                        else
                        {
                            // Message is set to B itself, so a failed lookup replies with a null,
                            // empty or whitespace message, and Data is not set on this path.
                            resultmodel.Success = false;
                            resultmodel.Message = B;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Data-layer exceptions and the rethrown parse error both end here, and
                        // both give Success false with the exception's message.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // The outer catch keeps any exception from the checks out of the HTTP pipeline;
                // the reply is still built in finally.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                Temp = JsonConvert.SerializeObject(resultmodel);
                // The reply is built the same way on every path, so clients can always parse the
                // body as a Result.
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            log.Debug("获取委外采购退货单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 获取委外采购入库单
        /// <summary>
        /// Fetches through OutsourcingReceiveDocNegative.Get. It differs from
        /// GETOutsourcingReturnBack in entity type, data class and failure text: a blank result
        /// gives a fixed failure message instead of the blank string.
        /// </summary>
        [Route("api/OutsourcingReceiveDocNegative/Get")]
        [HttpPost]
        /// <summary>
        /// 获取委外采购入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        public HttpResponseMessage GetOutsourcingReceiveDocNegative([FromBody] object JsonData)
        {

            log.Info("接口：api/OutsourcingReceiveDocNegative/Get");
            log.Info("获取委外采购入库单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        // The Create and Delete endpoints for this route use the same entity type,
                        // so one JSON shape serves get, create and delete.
                        List<LANTAVIAOutsourcingReceiveDocNegative> model = new List<LANTAVIAOutsourcingReceiveDocNegative>();
                        try
                        {
                            model = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReceiveDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            throw new Exception(resultmodel.Message);
                        }
                        BrilaTro.DataProject.OutsourcingReceiveDocNegative dal = new BrilaTro.DataProject.OutsourcingReceiveDocNegative();
                        // The returned string is sent back unchanged as Data when it holds any
                        // non-whitespace character.
                        string B = dal.Get(model);

                        if (!String.IsNullOrWhiteSpace(B))
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                            resultmodel.Data = B;                        }
                        else
                        {
                            resultmodel.Success = false;
                            // The blank result itself is dropped; only the fixed failure text
                            // reaches the caller.
                            resultmodel.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from OutsourcingReceiveDocNegative.Get surface to the caller
                        // through their message text.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Only reached by exceptions outside the inner try, since that try catches
                // everything thrown by parsing and the data call.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // The Result is serialized with Newtonsoft defaults, so its property names appear
                // in the body as declared.
                Temp = JsonConvert.SerializeObject(resultmodel);
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            log.Debug("获取委外采购入库单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 创建委外采购入库
        /// <summary>
        /// 创建委外采购入库
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/OutsourcingReceiveDocNegative/Create")]
        [HttpPost]
        public HttpResponseMessage CreateOutsourcingReceiveDocNegative([FromBody] object JsonData)
        {
            // Creates documents through
            // OutsourcingReceiveDocNegative.CreateOutsourcingReceiveDocNegative; a non-blank
            // return string counts as success and is sent back as Data.
            log.Info("接口：api/OutsourcingReceiveDocNegative/Create");
            log.Info("创建委外采购入库单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData
                                         //参数校验
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        List<LANTAVIAOutsourcingReceiveDocNegative> model = new List<LANTAVIAOutsourcingReceiveDocNegative>();
                        try
                        {
                            model = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReceiveDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            // The failure is logged with the full exception text before being
                            // reduced to the fixed message.
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";

                            throw new Exception(resultmodel.Message);

                        }
                        BrilaTro.DataProject.OutsourcingReceiveDocNegative dal = new BrilaTro.DataProject.OutsourcingReceiveDocNegative();
                        // The returned text is the only sign of success; the endpoint does not
                        // inspect what it contains.
                        string B = dal.CreateOutsourcingReceiveDocNegative(model);
                        if (!String.IsNullOrWhiteSpace(B))
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                            resultmodel.Data = B;
                        }
                        else
                        {
                            // Unlike the other failure branches, this one stores B in Data and
                            // sets no Message, so the reply's Message is whatever a new Result
                            // holds.
                            resultmodel.Success = false;
                            resultmodel.Data = B;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception here replaces the reply's message with the exception text;
                        // Data stays unset because the exception arrives before any assignment to
                        // it.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from the body checks, keeping the response shape identical to
                // the other failures.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // The content is assigned even when an exception was caught, so no path returns an
                // empty body.
                Temp = JsonConvert.SerializeObject(resultmodel);
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            log.Debug("创建委外采购入库单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 审核委外采购入库单
        /// <summary>
        /// Approves through PurchaseReceiveDoctNegative.Approve. Although routed under
        /// OutsourcingReceiveDocNegative, it deserializes the body as LANTAVIAPurchaseReceiveDoc,
        /// the type the purchase-receipt delete uses, so callers must post that shape.
        /// </summary>
        [Route("api/OutsourcingReceiveDocNegative/Approve")]
        [HttpPost]
        /// <summary>
        /// 审核委外采购入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        public HttpResponseMessage ApproveOutsourcingReceiveDocNegative([FromBody] object JsonData)
        {

            log.Info("接口：api/OutsourcingReceiveDocNegative/Approve");
            log.Info("审核委外采购入库单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        List<LANTAVIAPurchaseReceiveDoc> model = new List<LANTAVIAPurchaseReceiveDoc>();
                        try
                        {
                            // Items are read as LANTAVIAPurchaseReceiveDoc, so fields present only
                            // on LANTAVIAOutsourcingReceiveDocNegative are not carried into this
                            // call.
                            model = JsonConvert.DeserializeObject<List<LANTAVIAPurchaseReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            throw new Exception(resultmodel.Message);
                        }
                        BrilaTro.DataProject.PurchaseReceiveDoctNegative dal = new BrilaTro.DataProject.PurchaseReceiveDoctNegative();
                        // Approve returns a bool, so the reply never carries Data; true and false
                        // map to fixed success and failure messages.
                        bool B = dal.Approve(model);
                        if ((B))
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                        }
                        else
                        {
                            // A false result gives no detail; any reason from the data layer
                            // reaches the caller only if Approve throws instead.
                            resultmodel.Success = false;
                            resultmodel.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown by Approve shows up as Success false with that
                        // exception's message.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Reached only when the body checks themselves throw.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // The serialized Result is both returned and logged below, so log and reply match.
                Temp = JsonConvert.SerializeObject(resultmodel);
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            log.Debug("审核委外采购入库单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 删除委外采购入库单
        /// <summary>
        /// Deletes through OutsourcingReceiveDocNegative.Delete. Its result test is reversed from
        /// the purchase-receipt delete above: here an empty return means success.
        /// </summary>
        [Route("api/OutsourcingReceiveDocNegative/Delete")]
        [HttpPost]
        //删除委外采购入库单
        public HttpResponseMessage DeleteOutsourcingReceiveDocNegative([FromBody] object JsonData)
        {
            log.Info("接口：api/OutsourcingReceiveDocNegative/Delete");
            // The log wording matches DeleteOutsourcingReceiveDoc, so the route line logged just
            // before is what tells the two deletes apart.
            log.Info("删除采购入库单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        List<LANTAVIAOutsourcingReceiveDocNegative> model = new List<LANTAVIAOutsourcingReceiveDocNegative>();
                        try
                        {
                            // The same entity list shape as the Get and Create endpoints on this
                            // route is expected here.
                            model = JsonConvert.DeserializeObject<List<LANTAVIAOutsourcingReceiveDocNegative>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            throw new Exception(resultmodel.Message);
                        }
                        BrilaTro.DataProject.OutsourcingReceiveDocNegative dal = new BrilaTro.DataProject.OutsourcingReceiveDocNegative();
                        string B = dal.Delete(model);

                        // Example: Delete returning null or "" gives Success true; returning any
                        // text, even a single space, gives Success false with a fixed message, and
                        // that text is passed back in neither Message nor Data.
                        if (String.IsNullOrEmpty(B))
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                        }
                        else
                        {
                            resultmodel.Success = false;
                            resultmodel.Message = "接口调用失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from Delete reach the caller with their message, unlike a
                        // returned error string, which is dropped.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Covers exceptions raised while testing the body, before parsing begins.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // Every outcome of the delete, success or failure, is sent as a Result in the same
                // JSON shape.
                Temp = JsonConvert.SerializeObject(resultmodel);
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            log.Debug("删除采购入库单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 获取成品入库单
        /// <summary>
        /// Fetches through ManufactureReceiveDoc.Get, with the same blank-means-failure rule as
        /// GETOutsourcingReturnBack, including the blank failure Message.
        /// </summary>
        [Route("api/ManufactureReceiveDoc/Get")]
        [HttpPost]
        /// <summary>
        /// 获取成品入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        public HttpResponseMessage GetManufactureReceiveDoc([FromBody] object JsonData)
        {

            log.Info("接口：api/ManufactureReceiveDoc/Get");
            log.Info("获取成品入库单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        // LANTAVIAManufactureReceiveDoc is the body shape for all five
                        // ManufactureReceiveDoc endpoints in this class, including
                        // CreateManufactureReceiveDocT and CreateManufactureLFReceiveDoc.
                        List<LANTAVIAManufactureReceiveDoc> model = new List<LANTAVIAManufactureReceiveDoc>();
                        try
                        {
                            model = JsonConvert.DeserializeObject<List<LANTAVIAManufactureReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            throw new Exception(resultmodel.Message);
                        }
                        // All five ManufactureReceiveDoc endpoints use this one data class and
                        // differ only in which method they call on it.
                        BrilaTro.DataProject.ManufactureReceiveDoc dal = new BrilaTro.DataProject.ManufactureReceiveDoc();
                        string B = dal.Get(model);

                        if (!String.IsNullOrWhiteSpace(B))
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                            resultmodel.Data = B;
                        }
                        else
                        {
                            resultmodel.Success = false;
                            // Passing B as the message means a failed lookup replies with no
                            // usable text.
                            resultmodel.Message = B;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reports parse and data-layer failures the same way, telling them apart
                        // only by the message text.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown outside the inner try are handled here.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // The body is assigned once, here, after every branch has finished writing the
                // Result.
                Temp = JsonConvert.SerializeObject(resultmodel);
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            log.Debug("获取成品入库单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 创建成品入库单

        /// <summary>
        /// 创建成品入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/ManufactureReceiveDoc/Create")]
        [HttpPost]
        public HttpResponseMessage CreateManufactureReceiveDoc([FromBody] object JsonData)
        {
            // Creates through ManufactureReceiveDoc.CreateManufactureReceiveDoc; a non-blank
            // return is success and becomes Data, while a blank one is failure with that blank
            // text as Message.
            log.Info("接口：api/ManufactureReceiveDoc/Create");
            log.Info("创建成品入库单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        List<LANTAVIAManufactureReceiveDoc> model = new List<LANTAVIAManufactureReceiveDoc>();
                        try
                        {
                            // An array is required even for a single document; a bare object fails
                            // here and returns the fixed format message.
                            model = JsonConvert.DeserializeObject<List<LANTAVIAManufactureReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            throw new Exception(resultmodel.Message);
                        }
                        BrilaTro.DataProject.ManufactureReceiveDoc dal = new BrilaTro.DataProject.ManufactureReceiveDoc();
                        // The whole list goes to one create call; how many documents result is
                        // decided by the data layer.
                        string B = dal.CreateManufactureReceiveDoc(model);
                        if (!String.IsNullOrWhiteSpace(B))
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                            resultmodel.Data = B;
                        }
                        else
                        {
                            resultmodel.Success = false;
                            // The failure reply carries the blank or null string as its message.
                            resultmodel.Message = B;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown during create come back to the caller as their message
                        // text with Success false.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Validation-time exceptions are caught here instead of reaching the HTTP
                // pipeline.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // The status code is left at OK even for failures; only Success in the body
                // reports the outcome.
                Temp = JsonConvert.SerializeObject(resultmodel);
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            log.Debug("创建成品入库单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 创建成品入库单[退]

        /// <summary>
        /// 创建成品入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/CreateManufactureReceiveDocT/Create")]
        [HttpPost]
        public HttpResponseMessage CreateManufactureReceiveDocT([FromBody] object JsonData)
        {
            // Same flow and body shape as CreateManufactureReceiveDoc but calls
            // CreateManufactureReceiveDocT and answers on its own route. Its reply log line reuses
            // the plain create wording, so the route line logged first identifies it.
            log.Info("接口：api/CreateManufactureReceiveDocT/Create");
            log.Info("创建成品入库单[退]传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        List<LANTAVIAManufactureReceiveDoc> model = new List<LANTAVIAManufactureReceiveDoc>();
                        try
                        {
                            // The body is read into the same entity type as the plain create, so
                            // both creates accept the same fields.
                            model = JsonConvert.DeserializeObject<List<LANTAVIAManufactureReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            throw new Exception(resultmodel.Message);
                        }
                        BrilaTro.DataProject.ManufactureReceiveDoc dal = new BrilaTro.DataProject.ManufactureReceiveDoc();
                        // Only this call differs from CreateManufactureReceiveDoc; the handling of
                        // its string result is identical.
                        string B = dal.CreateManufactureReceiveDocT(model);
                        if (!String.IsNullOrWhiteSpace(B))
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                            resultmodel.Data = B;
                        }
                        else
                        {
                            resultmodel.Success = false;
                            // A blank result gives Success false with that blank text as Message,
                            // as in the plain create.
                            resultmodel.Message = B;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse errors and exceptions from CreateManufactureReceiveDocT are both
                        // reported through this catch.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the body checks are handled here.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // The Result is serialized on every path, so the caller always receives a JSON
                // body.
                Temp = JsonConvert.SerializeObject(resultmodel);
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            log.Debug("创建成品入库单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 创建连副产品入库单

        /// <summary>
        /// 创建连副产品入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/ManufactureLFReceiveDoc/Create")]
        [HttpPost]
        public HttpResponseMessage CreateManufactureLFReceiveDoc([FromBody] object JsonData)
        {
            // Same flow and body shape as CreateManufactureReceiveDoc, calling
            // CreateManufactureReceiveDoc1 on the same data class; a non-blank return is success
            // and becomes Data.
            log.Info("接口：api/ManufactureLFReceiveDoc/Create");
            log.Info("创建连副产品入库单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        List<LANTAVIAManufactureReceiveDoc> model = new List<LANTAVIAManufactureReceiveDoc>();
                        try
                        {
                            // A body that is not a JSON array of LANTAVIAManufactureReceiveDoc
                            // items ends in the fixed format message.
                            model = JsonConvert.DeserializeObject<List<LANTAVIAManufactureReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            throw new Exception(resultmodel.Message);
                        }
                        BrilaTro.DataProject.ManufactureReceiveDoc dal = new BrilaTro.DataProject.ManufactureReceiveDoc();
                        // Only the data-layer method differs from the other manufacture creates;
                        // the string result is wrapped the same way.
                        string b = dal.CreateManufactureReceiveDoc1(model);
                        if (!String.IsNullOrWhiteSpace(b))
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                            resultmodel.Data = b;
                        }
                        else
                        {
                            resultmodel.Success = false;
                            // A blank result is passed through as the message, giving a failure
                            // reply with no usable text.
                            resultmodel.Message = b;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from CreateManufactureReceiveDoc1 reach the caller through
                        // their message.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Handles exceptions thrown while the body is checked.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // The body is always JSON with the Result's fields, whatever happened above.
                Temp = JsonConvert.SerializeObject(resultmodel);
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            log.Debug("创建连副产品入库单返回值：" + Temp);
            return result;
        }
        #endregion

        #region 审核
        /// <summary>
        /// Approves through ManufactureReceiveDoc.Approve. The bool is tested negated first, but
        /// the outcome matches the other approve: false gives a fixed failure message, true a fixed
        /// success message, and neither sets Data.
        /// </summary>
        [Route("api/ManufactureReceiveDoc/Approve")]
        [HttpPost]
        /// <summary>
        /// 审核成品入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        public HttpResponseMessage ApproveManufactureReceiveDoc([FromBody] object JsonData)
        {
            log.Info("接口：api/ManufactureReceiveDoc/Approve");
            // The log labels here use different wording from the region title, so the route line
            // logged just before identifies this endpoint in the log.
            log.Info("审核委外退料单传入值：" + JsonData);
            HttpResponseMessage result = new HttpResponseMessage();
            Result resultmodel = new Result();
            string Temp = string.Empty;  //返回值 JsonData

            //参数校验
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    //后台调用
                    try
                    {
                        List<LANTAVIAManufactureReceiveDoc> model = new List<LANTAVIAManufactureReceiveDoc>();
                        try
                        {
                            model = JsonConvert.DeserializeObject<List<LANTAVIAManufactureReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            resultmodel.Success = false;
                            resultmodel.Message = "JSON格式不正确！";
                            throw new Exception(resultmodel.Message);
                        }
                        BrilaTro.DataProject.ManufactureReceiveDoc dal = new BrilaTro.DataProject.ManufactureReceiveDoc();
                        // Approve takes the whole deserialized list; one bool stands for the
                        // outcome of the entire list.
                        Boolean B = dal.Approve(model);
                        if (!B)
                        {
                            resultmodel.Success = false;
                            resultmodel.Message = "接口调用失败！";
                        }
                        else
                        {
                            resultmodel.Success = true;
                            resultmodel.Message = "接口调用成功！";
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from Approve replaces the fixed messages with its own text.
                        log.Error("调用后台失败：" + ex.ToString());
                        resultmodel.Success = false;
                        resultmodel.Message = ex.Message;
                    }
                }
                else
                {
                    resultmodel.Success = false;
                    resultmodel.Message = "请传入参数";
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the body checks are caught here.
                log.Error("参数检验失败：" + ex.ToString());
                resultmodel.Success = false;
                resultmodel.Message = ex.Message;
            }
            finally
            {
                // The reply is built after every branch, so the true and false outcomes and both
                // catches share one response shape.
                Temp = JsonConvert.SerializeObject(resultmodel);
                result.Content = new StringContent(Temp, Encoding.GetEncoding("UTF-8"), "application/json");
            }

            // The reply is logged after the finally block, once the body has been built, using the
            // same labels as the input log line.
            log.Debug("审核委外退料单返回值：" + Temp);
            return result;
        }
        #endregion
    }
}
