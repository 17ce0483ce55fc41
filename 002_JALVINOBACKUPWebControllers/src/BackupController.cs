/*
 * Exposes a Web API whose POST sync actions each take a JSON envelope, read it as a
 * RequestContext, deserialize its Content string into an action-specific request (a single object
 * or a list), and hand it to a BackupAppService built from the envelope's Client and Action. Every
 * action catches any exception and returns a CommonResponse with success false and the exception
 * message, so failures reach the caller as a response body rather than an HTTP error. The settings
 * actions differ: QuerySettings uses the service made in the constructor, while AddSetting and
 * DeleteSetting replace it with a parameterless one and read the setting directly from the body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using JALVINO.BACKUP.Application;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JALVINO.BACKUP.Web.Controllers
{
    /// <summary>
    /// 容灾服务API控制器
    /// </summary>
    public class BackupController : ApiController
    {
        /// <summary>
        /// Shared service reference that most actions overwrite before use, so the instance that
        /// does the work is the one last assigned in the current action, not necessarily the
        /// constructor's.
        /// </summary>
        private BackupAppService _appSrv;

        private BackupController()
            : base()
        {
            // Parameterless instance kept for QuerySettings, the only action that uses the field
            // without assigning it first.
            _appSrv = new BackupAppService();
        }

        /// <summary>
        /// 同步储值卡信息数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipSavCard([FromBody]JObject data)
        {
            // Created before the try so the catch block has an object to mark as failed; on
            // success it is replaced wholesale by the service's own response.
            CommonResponse response = new CommonResponse();
            try
            {
                // The envelope's Content is itself a JSON string rather than a nested object,
                // which is why a second deserialization pass follows to get the typed request.
                RequestContext context = data.ToObject<RequestContext>();
                VipSavCardRequest request = JsonConvert.DeserializeObject<VipSavCardRequest>(context.Content);
                // Built after the request is parsed, so malformed Content fails before any service
                // is created; the new instance carries this caller's Client and Action into the
                // service call.
                _appSrv = new BackupAppService(context.Client,context.Action);
                response = await _appSrv.VipSavCard(request);
            }
            catch (Exception ex)
            {
                // If the await throws, response was never reassigned, so the fresh object from the
                // start of the method is what gets flagged and returned.
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 同步储值卡信息数据(特定专柜)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipSavCardSpec([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // Same envelope flow as VipSavCard; only the request type and the service method
                // differ.
                VipSavCardSpecRequest request = JsonConvert.DeserializeObject<VipSavCardSpecRequest>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.VipSavCardSpec(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 保养物品流水数据同步
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> TendLuggage([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // Same envelope flow, with the Content parsed as a TendLuggageRequest.
                TendLuggageRequest request = JsonConvert.DeserializeObject<TendLuggageRequest>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.TendLuggage(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 赠送卡记录更新
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipGiftcertUpdate([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // Content here is a single gift certificate object; compare VipGiftcert below,
                // which expects an array.
                VipGiftcertRequest request = JsonConvert.DeserializeObject<VipGiftcertRequest>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.VipGiftcertUpdate(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 赠送卡记录更新(选中)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipGiftcert([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // Content must be a JSON array; a single object in Content makes deserialization
                // throw, which the catch turns into a failed response.
                List<VipGiftcertRequest> request = JsonConvert.DeserializeObject<List<VipGiftcertRequest>>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.VipGiftcert(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 证物袋记录同步
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipCertbags([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // Single certificate bag object, as opposed to the array form taken by
                // VipCertbagsFlow.
                VipCertbagsRequest request = JsonConvert.DeserializeObject<VipCertbagsRequest>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.VipCertbags(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 证物袋流水同步
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipCertbagsFlow([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // Content must be a JSON array of flow entries, each deserialized into its own
                // VipCertbagsFlowRequest.
                List<VipCertbagsFlowRequest> request = JsonConvert.DeserializeObject<List<VipCertbagsFlowRequest>>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.VipCertbagsFlow(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 存储物品记录数据同步
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipStored([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // VipStoredRequest is shared by VipStored, VipStoredUpdate and VipStoredSaleflow;
                // the same Content shape is accepted by all three and only the service method
                // chosen decides what happens.
                VipStoredRequest request = JsonConvert.DeserializeObject<VipStoredRequest>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.VipStored(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 存储物品记录数据更新
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipStoredUpdate([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // Same request type as VipStored, routed to the update method instead.
                VipStoredRequest request = JsonConvert.DeserializeObject<VipStoredRequest>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.VipStoredUpdate(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 存储物品数据更新(获取销售出去物品的流水)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipStoredSaleflow([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // Same request type again, routed to the sale-flow method.
                VipStoredRequest request = JsonConvert.DeserializeObject<VipStoredRequest>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.VipStoredSaleflow(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 会员资料更新
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommonResponse> VipInfoUpdate([FromBody]JObject data)
        {
            CommonResponse response = new CommonResponse();
            try
            {
                RequestContext context = data.ToObject<RequestContext>();
                // Member info Content is parsed as a VipInfoRequest and passed on unchanged.
                VipInfoRequest request = JsonConvert.DeserializeObject<VipInfoRequest>(context.Content);
                _appSrv = new BackupAppService(context.Client, context.Action);
                response = await _appSrv.VipInfoUpdate(request);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }
        

        /// <summary>
        /// 查询系统配置信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CommonResponse QuerySettings()
        {
            // The typed response carries the settings list in data, while the method returns it
            // through the base CommonResponse type like the other actions.
            CommonResponse<List<t_sys_system>> response = new CommonResponse<List<t_sys_system>>();
            try
            {
                // No envelope and no Client or Action here: the call runs on the instance assigned
                // in the constructor.
                response.data = this._appSrv.QuerySettings();
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 增加系统配置信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public CommonResponse AddSetting([FromBody]JObject data)
        {
            CommonResponse<bool> response = new CommonResponse<bool>();
            // Assigned outside the try, so an exception from this constructor is not converted
            // into a failed response and propagates out of the action.
            this._appSrv = new BackupAppService();
            try
            {
                // The body is the setting object itself, not a RequestContext envelope with a
                // Content string.
                t_sys_system setting = data.ToObject<t_sys_system>();
                // MapPath turns the application-relative path under the DB folder into a physical
                // server path, and that path is passed to AddSetting together with the setting;
                // the boolean result becomes data.
                response.data = this._appSrv.AddSetting(setting, HttpContext.Current.Server.MapPath("~/DB/[容灾数据库中执行]创建容灾业务数据表.sql"));
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// 删除系统配置信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public CommonResponse DeleteSetting([FromBody]JObject data)
        {
            CommonResponse<bool> response = new CommonResponse<bool>();
            // Replaces the field with a parameterless instance, as in AddSetting, before the
            // setting is read.
            this._appSrv = new BackupAppService();
            try
            {
                t_sys_system setting = data.ToObject<t_sys_system>();
                // Unlike AddSetting, no script path is passed; the boolean result from the service
                // is returned in data, and any exception leaves data at its default of false with
                // success set to false.
                response.data = this._appSrv.DeleteSetting(setting);
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }
    }
}
