using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Com.Valrara.Common.Entity;
using WebApiFileSync.Service;

namespace WebApiFileSync.Controllers
{

    [Route("{controller}/{action}/{id?}")]
    [ApiController]
    public class ValraraBaseController : ControllerBase
    {
        public string? RequestToken {
            get {
                string TraceIdentifier = this.HttpContext.TraceIdentifier;
                return ClientService.GetToken(TraceIdentifier);
            }
         }
        public IHttpContextAccessor _accessor;
        public ClientWebEntity? RequestClient {
            get {
                return  ClientService.ValidateToken(RequestToken);
            }
        }
        public string RequestIP
        {
            get
            {
                var ip=  this._accessor.HttpContext.Connection.RemoteIpAddress.MapToIPv4().ToString();
              
                return ip;
            }
        }






    }
}
