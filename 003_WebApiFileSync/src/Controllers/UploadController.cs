/*
 * Receives uploads from a client that is identified by its token. The token is found through the
 * request's TraceIdentifier and then validated by ClientService. The upload is routed to one of
 * that client's sync tasks, named in a request header. Both endpoints end in UploadContent:
 * UploadReadMore sends a list of text lines and UploadOne sends the first multipart file. Files
 * are written to the task's target directory, or, when the task has no target, to a per-client
 * folder under the upload directory.
 */
using Com.Valrara.Common.Entity;
using Com.Valrara.Common.Util;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using WebApiFileSync.Service;

namespace WebApiFileSync.Controllers
{
    [ApiController]
    [Route("{controller}/{action}/{id?}")]
    public class UploadController : Controller
    {
        private readonly IWebHostEnvironment _environment;
        /// <summary>
        /// Fallback root for uploads whose task has no target directory; each client gets a
        /// subfolder named by its Id.
        /// </summary>
        public static string _dir = AppContext.BaseDirectory + Data._UploadPath;
        public IActionResult Index()
        {
            return View();
        }


        public UploadController(IWebHostEnvironment env)
        {
            _environment = env;
        }
        public IActionResult UploadReadMore([FromBody] ReadMoreEntity readMore)
        {
            var c = GetClient();
            if (c==null)
            {
                throw new Exception("未找到客户端");
            }
            // Text is passed as a list of lines with no form file; UploadContent tells the two
            // cases apart by checking whether content is null.
            UploadContent(c, readMore.FileName, readMore.Content,null);

            return Ok(@"上传成功！" + readMore.FileName);
        }

        public IActionResult UploadOne()
        {
            var c = GetClient();
            var form = this.HttpContext.Request.Form;
            var files = form.Files;
            if (files.Count > 0)
            {
                // Only the first file in the form is stored; any further files are ignored.
                var file = files[0];
                UploadContent(c, file.FileName, null, file);
                return Content(@"上传成功！" + file.FileName);
            }
            else
            {
                return Content("没选择文件！");
            }
        }



        private void UploadContent(ClientWebEntity c, string fileName,List<string>? content,IFormFile? file)
        {
            string taskId = Request.Headers[Data._HeaderTaskIdName].ToString();
            var task= c.Tasks.Where((m) => m.Id == taskId).FirstOrDefault();
            if (task != null)
            {
                // When the task has no target, no credentials are used and the file goes to
                // _dir\<clientId>.
                var user = string.IsNullOrEmpty(task.To) ? "" : task.ToUser;
                var pwd= string.IsNullOrEmpty(task.To) ? "" : task.ToPwd;
                var todir= string.IsNullOrEmpty(task.To) ?   _dir+"\\"+c.Id : task.To;
                // The directory check and the writes happen inside the SharedDirTool scope, which
                // is disposed once the file is written.
                using (SharedDirTool tool = new SharedDirTool(user,pwd,todir,true))
                {

                    if (!System.IO.Directory.Exists(todir))
                    {
                        System.IO.Directory.CreateDirectory(todir);
                    }

                    // Path.GetFileName strips any directory part from the supplied name, so
                    // "x/y/a.txt" is stored as "a.txt".
                    var filePath = todir + "/" + Path.GetFileName(fileName);
                    if (task.AddTimestamp == "1")
                    {
                        // With AddTimestamp "1", a 12-digit yyMMddHHmmss stamp is prepended with
                        // no separator. Uploads in different seconds then get different names,
                        // whereas without it an existing file is replaced.
                        filePath = todir + "/" + DateTime.Now.ToString("yyMMddHHmmss") + Path.GetFileName(fileName);
                    }

                    if (content!=null)
                    {
                        // Every line is followed by "\n", so ["a","b"] is written as "a\nb\n".
                        System.IO.File.WriteAllText(filePath, string.Concat(content.Select(m => m + "\n")));


                    }
                    else
                    {
                        using var stream = file.OpenReadStream();
                        // The whole upload is read into memory first. FileMode.Create then
                        // overwrites any file of the same name.
                        byte[] b = new byte[stream.Length];
                        stream.ReadExactly(b, 0, b.Length);
                        using FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                        fs.Write(b, 0, b.Length);
                        fs.Close();
                    }
                    

                }
            }
            else
            {
                throw new Exception("任务未找到");
            }
        }

        public string GetTk()
        {
            return ClientService.GetToken(this.HttpContext.TraceIdentifier);
        }
        public ClientWebEntity? GetClient()
        {
            // Returns null when the token does not resolve to a client.
            return ClientService.ValidateToken(GetTk());
        }
    }
}
