/*
 * Builds and runs the sync web server. Two middlewares wrap every controller call: the first turns
 * any exception into a 400 answer whose JSON message the client reads, and the second files the
 * request's token header under its TraceIdentifier for ClientService. Files in the Data folder are
 * served under /Data.
 */
using Com.Valrara.Common;
using Com.Valrara.Common.Entity;
using Com.Valrara.Common.Util;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.FileProviders;
using WebApiFileSync.Service;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddHttpContextAccessor();
builder.Services.AddControllersWithViews(options =>
{
    // ConfigController.GetClients checks group == null itself
    options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
    // HttpUtil.Post sends its JSON as text/plain
    options.InputFormatters.OfType<SystemTextJsonInputFormatter>().First().SupportedMediaTypes.Add("text/plain");
});

var app = builder.Build();

// 控制器抛出的异常消息交给调用方
app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    catch (Exception ex)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        await context.Response.WriteAsJsonAsync(new WebApiResponeEntity<object> { state = false, message = ex.Message });
    }
});

// 注册该请求的Token，控制器通过 ClientService.GetToken(TraceIdentifier) 读取
app.Use((context, next) =>
{
    // A missing token header is registered as an empty string.
    ClientService.Reg(context.TraceIdentifier, context.Request.Headers[Data._HeaderTokenName].ToString());
    return next();
});

// 客户端更新文件，ClientController.Update 给出的 /Data/ 地址
string dataPath = AppContext.BaseDirectory + "Data";
FileUtils.DirNotExistThenCreate(dataPath);
// ServeUnknownFileTypes lets files with extensions such as .config or .pdb be served; without it
// they would get 404.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(dataPath),
    RequestPath = "/Data",
    ServeUnknownFileTypes = true
});

app.MapControllers();

app.Run();
