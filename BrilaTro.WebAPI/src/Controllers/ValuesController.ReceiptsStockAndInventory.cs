/*
 * Receives JSON arrays in POST bodies and hands each array, parsed into a list of entity rows, to
 * one backend method picked by the route. Every action takes the same path: log the raw body,
 * reject a missing or empty one, deserialize it, call the backend, and wrap the answer in an
 * Entity.Result serialized as JSON. Errors at each step are caught and written into that Result
 * instead of changing the HTTP status, so callers must read Success and Message. Each request
 * builds its own backend object, and the static logger is the only state the actions share.
 */
using BrilaTro.DataProject;
using BrilaTro.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web.Http;

namespace BrilaTro.WebAPI.Controllers
{
    public partial class ValuesController : ApiController
    {
        /// <summary>
        /// Created once per type and named after the declaring type of the method running at
        /// initialisation, which is ValuesController; all requests and actions write through this
        /// one instance.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 创建连副产品入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/ManufactureLFFTReceiveDoc/Create")]
        [HttpPost]
        public HttpResponseMessage CreateManufactureLFFTReceiveDoc([FromBody] object JsonData)
        {
            // The body is logged before any check, so rejected and malformed calls are recorded
            // too; the null-conditional call keeps a missing body from throwing here.
            log.Info("接口：api/ManufactureLFReceiveDoc/Create");
            log.Info("创建连副产品(分摊)入库单传入值：" + JsonData?.ToString());
            // A new HttpResponseMessage starts with status 200 and nothing below changes it, so
            // failures also return 200 and differ only in the Result inside the body.
            HttpResponseMessage result = new HttpResponseMessage();
            // Holds the outcome that every branch fills in: Success plus Message, Data or both,
            // depending on the branch.
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            // Three nested try blocks: the innermost turns bad JSON into a fixed message, the
            // middle one reports backend failures, and this outer one catches anything thrown by
            // the checks themselves.
            try
            {
                // Rejects a null body, a body whose text is blank, and a body whose text is
                // exactly "[]"; any other text, such as an object instead of an array, passes and
                // is left to deserialization to refuse.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // The list starts empty only so the variable is assigned; it is either
                        // replaced by the parsed rows or abandoned by the throw below.
                        List<LANTAVIAManufactureReceiveDocam> lams = new List<LANTAVIAManufactureReceiveDocam>();
                        try
                        {
                            // If the text is not an array of these rows, Json.NET throws and the
                            // catch below takes over.
                            lams = JsonConvert.DeserializeObject<List<LANTAVIAManufactureReceiveDocam>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            // Json.NET's own error text is kept only in the log; the caller never
                            // sees it.
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            // Rethrowing with the fixed text sends control to the middle catch,
                            // which logs again and copies e.Message into Message, so the caller
                            // still sees exactly this fixed JSON-format message.
                            throw new Exception(re.Message);
                        }
                        // A new backend object is made for each request.
                        ManufactureReceiveDoc mt = new ManufactureReceiveDoc();
                        // 连副产品 (分摊) receipts go through CreateManufactureReceiveDocFT. The
                        // finished-goods endpoint uses LANTAVIAManufactureReceiveDoc rows and
                        // CreateManufactureReceiveDoc instead.
                        string str = mt.CreateManufactureReceiveDocFT(lams);
                        // Only blankness is tested: if the backend returns "A1" the caller gets
                        // Success true and Data "A1"; if it returns an empty string, Success is
                        // false and Message is that empty string.
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            re.Success = false;
                            re.Message = str;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;

                        re.Message = e.Message;
                    }
                }
                else
                {
                    re.Success = false;
                    // Example: a body of "[]" ends here, and the caller receives Success false
                    // with this fixed message and no Data.
                    re.Message = "请传入参数";
                }
            }
            catch (Exception e)
            {
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
            }
            finally
            {
                // Serializing in finally sets the body on every way out of the try, so the return
                // below never sends a response without content.
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            // Logged after finally, so this is exactly the text the caller receives.
            log.Debug("创建连副产品入库单返回值：" + res);
            return result;
        }

        /// <summary>
        /// 期初现存量获取
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/CurrentStockam/Get")]
        [HttpPost]
        public HttpResponseMessage CurrentStockamGet([FromBody] object JsonData)
        {
            // Same check, parse and wrap steps as the receipt actions, but the response is built
            // and returned inside the try, and built again in the outer catch, instead of once in
            // a finally block.
            log.Info("接口：api/CurrentStockam/Get");
            log.Info("期初现存量获取传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.Curram> lams = new List<Curram>();
                        try
                        {
                            // Json.NET must read the body as an array of Curram rows; a single
                            // JSON object is refused and reported through the fixed JSON-format
                            // message.
                            lams = JsonConvert.DeserializeObject<List<Entity.Curram>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            throw new Exception(re.Message);
                        }
                        ISComplete mt = new ISComplete();
                        // ISComplete.CurrentStockam answers with a string that is passed back
                        // untouched in Data.
                        string str = mt.CurrentStockam(lams);
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            // On a blank answer only Data is set, so Message is left as it was
                            // when the Result was created.
                            re.Success = false;
                            re.Data = str;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;
                        re.Message = e.Message;
                    }
                }
                else
                {
                    re.Success = false;
                    re.Message = "请传入参数";
                }
                // This serialization sits inside the try, so if it throws, the outer catch
                // serializes the Result a second time, now carrying the exception's message.
                res = JsonConvert.SerializeObject(re);
                // Calling ToString on a string returns that same string, so this body matches what
                // the outer catch would build.
                result.Content = new StringContent(res.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + res);
                return result;
            }
            catch (Exception e)
            {
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + res);
                return result;
            }
        }

        /// <summary>
        /// 奥美反写预开。预完工时间
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/MOHKWam/Update")]
        [HttpPost]
        public HttpResponseMessage MOHKWam([FromBody] object JsonData)
        {
            // Parsed moh rows go to ISComplete.mohkw; apart from the route, row type and backend
            // method, every step matches CurrentStockamGet, including the repeated response code
            // in the outer catch.
            log.Info("接口：api/MOHKWam/Get");
            log.Info("奥美反写订单行预计开/完工时间：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            try
            {
                // An empty array body stops here with the same failure as a missing body, so mohkw
                // is never called with no rows.
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.moh> lams = new List<moh>();
                        try
                        {
                            lams = JsonConvert.DeserializeObject<List<Entity.moh>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            // Json.NET's own error text goes only to the log; the caller gets the
                            // fixed message thrown here.
                            throw new Exception(re.Message);
                        }
                        ISComplete mt = new ISComplete();
                        string str = mt.mohkw(lams);
                        // A non-blank answer marks success; for example "X" would come back as
                        // Data, with the fixed success message.
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            // As in CurrentStockamGet, a blank answer fails with only Data set.
                            re.Success = false;
                            re.Data = str;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;
                        re.Message = e.Message;
                    }
                }
                else
                {
                    re.Success = false;
                    re.Message = "请传入参数";
                }
                // After any of the branches above, the Result is turned into the JSON body here.
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                // Logged just before returning, so the log shows the body actually sent.
                log.Debug("返回值：" + res);
                return result;
            }
            catch (Exception e)
            {
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + res);
                return result;
            }
        }

        /// <summary>
        /// 给奥美用，修改判定信息
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/Completeam/Approve")]
        [HttpPost]
        public HttpResponseMessage CompleteamCreate([FromBody] object JsonData)
        {
            // Unlike the string-based actions, this one receives a retez object from
            // ISComplete.Confirmam, and its IsSuccess flag, not the presence of text, decides the
            // outcome.
            log.Info("接口：api/Completeam/Approve");
            log.Info("奥美用判定接口传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.Completeam> lams = new List<Completeam>();
                        try
                        {
                            // Rows are Completeam entities; the two variants below bind the same
                            // type.
                            lams = JsonConvert.DeserializeObject<List<Entity.Completeam>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            throw new Exception(re.Message);
                        }
                        // A fresh ISComplete is made per request, as in the other ISComplete
                        // actions.
                        ISComplete mt = new ISComplete();
                        retez str = mt.Confirmam(lams);
                        // The whole retez object goes into Data on both branches, so the caller
                        // sees all of its serialized fields; on failure its Mess text also becomes
                        // Message.
                        if (str.IsSuccess)
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            re.Success = false;
                            re.Message = str.Mess;
                            re.Data = str;
                        }
                    }
                    catch (Exception e)
                    {
                        // A null retez would throw when IsSuccess is read and be reported here as
                        // a backend failure.
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;
                        re.Message = e.Message;
                    }
                }
                else
                {
                    re.Success = false;
                    re.Message = "请传入参数";
                }
                // The serialized Result, with the nested retez, becomes the body here.
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + res);
                return result;
            }
            catch (Exception e)
            {
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + res);
                return result;
            }
        }
        /// <summary>
        /// Same flow and retez handling as CompleteamCreate, bound to its own route and calling
        /// ISComplete.Confirmamnew instead.
        /// </summary>
        [Route("api/Completeamnew/Approve")]
        [HttpPost]
        public HttpResponseMessage Completeamnew([FromBody] object JsonData)
        {
            log.Info("接口：api/Completeamnew/Approve");
            log.Info("奥美用判定接口传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.Completeam> lams = new List<Completeam>();
                        try
                        {
                            lams = JsonConvert.DeserializeObject<List<Entity.Completeam>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            throw new Exception(re.Message);
                        }
                        ISComplete mt = new ISComplete();
                        // The only step that differs from CompleteamCreate; guard, parsing and
                        // response building are identical.
                        retez str = mt.Confirmamnew(lams);
                        if (str.IsSuccess)
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            // The failure text comes from the backend's Mess field, so its wording
                            // is set by Confirmamnew.
                            re.Success = false;
                            re.Message = str.Mess;
                            re.Data = str;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;
                        re.Message = e.Message;
                    }
                }
                else
                {
                    re.Success = false;
                    re.Message = "请传入参数";
                }
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + res);
                return result;
            }
            catch (Exception e)
            {
                // As in CompleteamCreate, reached only by exceptions from the guard or from the
                // serialization inside the try.
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + res);
                return result;
            }
        }

        /// <summary>
        /// A third copy of the Completeam flow that calls ISComplete.Confirmamnew05; the three
        /// actions differ only in route and backend method.
        /// </summary>
        [Route("api/Completeamnew05/Approve")]
        [HttpPost]
        public HttpResponseMessage Completeamnew05([FromBody] object JsonData)
        {
            log.Info("接口：api/Completeamnew/Approve");
            log.Info("奥美用判定接口传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.Completeam> lams = new List<Completeam>();
                        try
                        {
                            lams = JsonConvert.DeserializeObject<List<Entity.Completeam>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            throw new Exception(re.Message);
                        }
                        ISComplete mt = new ISComplete();
                        retez str = mt.Confirmamnew05(lams);
                        if (str.IsSuccess)
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            re.Success = false;
                            re.Message = str.Mess;
                            re.Data = str;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;
                        re.Message = e.Message;
                    }
                }
                else
                {
                    // A missing or empty body never reaches Confirmamnew05.
                    re.Success = false;
                    re.Message = "请传入参数";
                }
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + res);
                return result;
            }
            catch (Exception e)
            {
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("齐套检验返回值：" + res);
                return result;
            }
        }
        /// <summary>
        /// 创建委外采购入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/OutsourcingReceiveDocam/Create")]
        [HttpPost]
        public HttpResponseMessage CreateOutsourcingReceiveDocPOam([FromBody] object JsonData)
        {
            // Outsourcing receipts by order: LANTAVIAOutsourcingReceiveDoc rows go to
            // CreateOutsourcingReceiveDocByPOam, and the response is built once in finally, as in
            // CreateManufactureLFFTReceiveDoc.
            log.Info("接口：api/OutsourcingReceiveDocam/Create");
            log.Info("创建委外采购入(委外订单)传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingReceiveDoc> lams = new List<Entity.LANTAVIAOutsourcingReceiveDoc>();
                        try
                        {
                            // A parse failure is rethrown with the fixed message, which the middle
                            // catch then reports.
                            lams = JsonConvert.DeserializeObject<List<Entity.LANTAVIAOutsourcingReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            throw new Exception(re.Message);
                        }
                        // Outsourcing actions use an OutsourcingReceiveDoc backend object rather
                        // than ISComplete.
                        OutsourcingReceiveDoc ors = new OutsourcingReceiveDoc();
                        string str = ors.CreateOutsourcingReceiveDocByPOam(lams);
                        // The answer is tested only for blankness; a blank one fails with Data set
                        // and Message left unset.
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            re.Success = false;
                            re.Data = str;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;
                        re.Message = e.Message;
                    }
                }
                else
                {
                    re.Success = false;
                    re.Message = "请传入参数";
                }
            }
            catch (Exception e)
            {
                // Reached only if reading the body in the guard throws.
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
            }
            finally
            {
                // The finally block runs on every path, so the log line after it always has a
                // serialized Result to record.
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建委外采购入库单返回值：" + res);
            return result;
        }

        /// <summary>
        /// 创建委外采购入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/OutsourcingReceiveDoclfam/Create")]
        [HttpPost]
        public HttpResponseMessage CreateOutsourcingReceiveDocPOlfam([FromBody] object JsonData)
        {
            // Same flow as CreateOutsourcingReceiveDocPOam, including the rethrow on bad JSON, but
            // it calls CreateOutsourcingReceiveDocByPOArriveam. Both bind
            // LANTAVIAOutsourcingReceiveDoc, so only the route decides which backend path runs.
            log.Info("接口：api/OutsourcingReceiveDoclfam/Create");
            log.Info("创建委外采购入(委外订单)传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<Entity.LANTAVIAOutsourcingReceiveDoc> lams = new List<Entity.LANTAVIAOutsourcingReceiveDoc>();
                        try
                        {
                            lams = JsonConvert.DeserializeObject<List<Entity.LANTAVIAOutsourcingReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            throw new Exception(re.Message);
                        }
                        OutsourcingReceiveDoc ors = new OutsourcingReceiveDoc();
                        string str = ors.CreateOutsourcingReceiveDocByPOArriveam(lams);
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            // A blank answer leaves Message unset and Success false, so callers of
                            // this route must check Success rather than look for an error text.
                            re.Success = false;
                            re.Data = str;
                        }
                    }
                    catch (Exception e)
                    {
                        // Backend exceptions from the arrive path surface here with their message
                        // only.
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;
                        re.Message = e.Message;
                    }
                }
                else
                {
                    re.Success = false;
                    re.Message = "请传入参数";
                }
            }
            catch (Exception e)
            {
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
            }
            finally
            {
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建委外采购入库单返回值：" + res);
            return result;
        }


        /// <summary>
        /// 创建成品入库单
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/ManufactureReceiveDocDX/Create")]
        [HttpPost]
        public HttpResponseMessage CreateManufactureReceiveDocDX([FromBody] object JsonData)
        {
            // Finished-goods receipts use the same flow as CreateManufactureLFFTReceiveDoc, but
            // with LANTAVIAManufactureReceiveDoc rows and CreateManufactureReceiveDoc.
            log.Info("接口：api/ManufactureReceiveDocDX/Create");
            log.Info("创建成品入库单传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        List<LANTAVIAManufactureReceiveDoc> lams = new List<LANTAVIAManufactureReceiveDoc>();
                        try
                        {
                            lams = JsonConvert.DeserializeObject<List<LANTAVIAManufactureReceiveDoc>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            throw new Exception(re.Message);
                        }
                        ManufactureReceiveDoc mt = new ManufactureReceiveDoc();
                        // Any non-blank answer is treated as success and returned as Data.
                        string str = mt.CreateManufactureReceiveDoc(lams);
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            re.Success = false;
                            // On a blank answer Message receives that blank text, while the
                            // outsourcing actions put it in Data.
                            re.Message = str;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;

                        re.Message = e.Message;
                    }
                }
                else
                {
                    re.Success = false;
                    re.Message = "请传入参数";
                }
            }
            catch (Exception e)
            {
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
            }
            finally
            {
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
            }
            log.Debug("创建成品入库单返回值：" + res);
            return result;
        }

        /// <summary>
        /// 期初库存录入
        /// </summary>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [Route("api/CreateInventory/Create")]
        [HttpPost]
        public HttpResponseMessage CreateInventory([FromBody] object JsonData)
        {
            // Opening stock entry goes through CreateInv with LANTAVIAInventory rows. The response is
            // handled as in CurrentStockamGet.
            log.Info("接口：api/CreateInventory/Create");
            log.Info("创建传入值：" + JsonData?.ToString());
            HttpResponseMessage result = new HttpResponseMessage();
            Entity.Result re = new Entity.Result();
            string res = string.Empty;
            try
            {
                if (JsonData != null && !string.IsNullOrWhiteSpace(JsonData.ToString()) && JsonData.ToString() != "[]")
                {
                    try
                    {
                        // Rows bind to LANTAVIAInventory; a body that is not an array of these
                        // fails with the fixed JSON-format message.
                        List<LANTAVIAInventory> lams = new List<LANTAVIAInventory>();
                        try
                        {
                            lams = JsonConvert.DeserializeObject<List<LANTAVIAInventory>>(JsonData.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Error("转换失败：" + e.ToString());
                            re.Success = false;
                            re.Message = "JSON格式不正确！";
                            throw new Exception(re.Message);
                        }
                        // In these positions C# looks up only types, so CreateInventory names the
                        // backend class and not this action method of the same name.
                        CreateInventory mt = new CreateInventory();
                        // CreateInv receives all parsed rows in one call, and only its string
                        // answer decides success.
                        string str = mt.CreateInv(lams);
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            re.Success = true;
                            re.Message = "接口调用成功！";
                            re.Data = str;
                        }
                        else
                        {
                            // A blank answer sets only Data, as in CurrentStockamGet.
                            re.Success = false;
                            re.Data = str;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("调用后台失败：" + e.ToString());
                        re.Success = false;
                        re.Message = e.Message;
                    }
                }
                else
                {
                    re.Success = false;
                    re.Message = "请传入参数";
                }
                // Serialization and return sit inside the try, so a failure here falls to the
                // outer catch, which builds the response again.
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res.ToString(), Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("返回值：" + res);
                return result;
            }
            catch (Exception e)
            {
                log.Error("参数检验失败：" + e.ToString());
                re.Success = false;
                re.Message = e.Message;
                res = JsonConvert.SerializeObject(re);
                result.Content = new StringContent(res, Encoding.GetEncoding("UTF-8"), "application/json");
                log.Debug("创建物料返回值：" + res);
                return result;
            }
        }
    }
}
