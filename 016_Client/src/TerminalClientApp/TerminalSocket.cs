using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Proxy.WebApps.ClientSDK.WebTM;
using WebApp.Infrastructure;

namespace TerminalClientApp
{
    /// <summary>
    /// The web terminal's WebSocket endpoint, where the Test page's connect redirect leads:
    /// /{protocol}:{port}?gateway=...&amp;hostkey=...&amp;username=(base64)&amp;password=(base64),
    /// or station= in place of gateway and hostkey for a host reached directly. Each connection
    /// gets its own WebTM session; a plain GET there gets the terminal's view (Pages/Terminal.cshtml).
    /// </summary>
    public static class TerminalSocket
    {
        public static IEndpointConventionBuilder Map(IEndpointRouteBuilder endpoints)
        {
            return endpoints.Map("/{protocol}:{port:int}", Run);
        }

        private static async Task Run(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                if (HttpMethods.IsGet(context.Request.Method))
                {
                    // A plain GET gets the terminal's view, which opens the WebSocket here.
                    await new ViewResult { ViewName = "/Pages/Terminal.cshtml" }.ExecuteResultAsync(
                        new ActionContext(context, context.GetRouteData(), new ActionDescriptor()));
                    return;
                }
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            IQueryCollection query = context.Request.Query;
            string gateway = query.ContainsKey("gateway") ? query["gateway"].ToString() : query["station"].ToString();
            var webTM = new WebTM(context.Connection.Id, "TerminalClient", ProxyUtils.GetEnduserClientAddr(context),
                ProxyUtils.GetWorkstationId(), Guid.NewGuid().ToString());
            using (WebSocket webSocket = await context.WebSockets.AcceptWebSocketAsync())
            {
                await webTM.Run(webSocket, (string)context.Request.RouteValues["protocol"], gateway,
                    int.Parse((string)context.Request.RouteValues["port"]), query["hostkey"],
                    FromBase64(query["username"]), FromBase64(query["password"]), context.RequestAborted);
            }
        }

        private static string FromBase64(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value ?? ""));
        }
    }
}
