/*
 * Builds the final handler for requests that failed with an exception. It reads the error that
 * ASP.NET Core's exception handler middleware records in IExceptionHandlerPathFeature and maps
 * known application exceptions to HTTP status codes. Token, connection, permission and not-found
 * failures get 401, 502, 403 and 404 with a short plain-text body. Address-parsing failures get
 * 400 with a JSON ProblemDetails whose title is the exception message and whose detail is the
 * rejected text.
 */
using System;
using Belbeno.Oik.Web.Infrastructure.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Infrastructure.Util
{
    public static class ExceptionUtil
    {
        public static Action<IApplicationBuilder> ContextMiddleware()
        {
            return a =>
            {
                // Run makes this delegate the end of the branch, so nothing after it sees the
                // request.
                a.Run(async context =>
                {
                    // When the feature is absent, the null-conditional yields null, which matches
                    // no case below.
                    var exception = context.Features.Get<IExceptionHandlerPathFeature>()?.Error;
                    // Exceptions of any other type match no case, so this handler sets no status
                    // and writes no body for them.
                    switch (exception)
                    {
                        case TokenException:
                            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                            await context.Response.WriteAsync(
                                $"Status Code: {StatusCodes.Status401Unauthorized}; Unauthorized");
                            break;
                        case ServerNotConnectedException:
                            context.Response.StatusCode = StatusCodes.Status502BadGateway;
                            await context.Response.WriteAsync(
                                $"Status Code: {StatusCodes.Status502BadGateway}; Bad Gateway");
                            break;
                        case ForbiddenException:
                            context.Response.StatusCode = StatusCodes.Status403Forbidden;
                            await context.Response.WriteAsync(
                                $"Status Code: {StatusCodes.Status403Forbidden}; Forbidden");
                            break;
                        case NotFoundException:
                            context.Response.StatusCode = StatusCodes.Status404NotFound;
                            await context.Response.WriteAsync(
                                $"Status Code: {StatusCodes.Status404NotFound}; Not Found");
                            break;
                        // The type pattern binds the exception so that TmAddrString can go into
                        // Detail; ContentType is set before writing because headers cannot change
                        // once the body has started.
                        case TmAddrParserException tmAddrParserException:
                            context.Response.StatusCode = StatusCodes.Status400BadRequest;
                            context.Response.ContentType = "application/json";
                            await context.Response.WriteAsync(JsonConvert.SerializeObject(new ProblemDetails
                            {
                                Detail = tmAddrParserException.TmAddrString,
                                Status = StatusCodes.Status400BadRequest,
                                Title = tmAddrParserException.Message
                            }));
                            break;
                        case TobParserException tobParserException :
                            context.Response.StatusCode = StatusCodes.Status400BadRequest;
                            context.Response.ContentType = "application/json";
                            await context.Response.WriteAsync(JsonConvert.SerializeObject(new ProblemDetails
                            {
                                Detail = tobParserException.TobString,
                                Status = StatusCodes.Status400BadRequest,
                                Title = tobParserException.Message
                            }));
                            break;
                    }
                });
            };
        }
    }
}
