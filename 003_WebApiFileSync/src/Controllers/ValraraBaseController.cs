/*
 * Shared base for the API controllers: it sets the {controller}/{action}/{id?} route and resolves
 * the caller's token, client and IPv4 address on demand. Derived controllers must set _accessor
 * before RequestIP is used.
 */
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
                return ClientService.GetToken(this.HttpContext.TraceIdentifier);
            }
         }
        public IHttpContextAccessor _accessor;
        public ClientWebEntity? RequestClient {
            get {
                // Each access looks up the token again and validates it again; nothing is cached
                // between calls.
                return  ClientService.ValidateToken(RequestToken);
            }
        }
        public string RequestIP
        {
            get
            {
                return this._accessor.HttpContext.Connection.RemoteIpAddress.MapToIPv4().ToString();
            }
        }






    }
}
