/*
 * Configures the web API that the host serves: controllers found in the assembly containing
 * AppJobManagerController, JSON with protobuf support, API versions read from a request header,
 * and Swagger documents. Every route is served under the /SrcService path base. The Swagger
 * endpoints and the developer error page are turned on only in the Development environment.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerUI;
using Asp.Versioning;
using Asp.Versioning.ApiExplorer;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using GarmeVan.Remote.Client.Controllers;

namespace GarmeVan.Remote.Client
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // Protobuf support is added to the shared System.Text.Json options. AddApplicationPart
            // adds the controllers' assembly to the search for controllers.
            services.AddControllers().AddJsonOptions(delegate (JsonOptions options)
            {
                options.JsonSerializerOptions.AddProtobufSupport();
                return;
            }).AddApplicationPart(typeof(AppJobManagerController).Assembly);
            // A request without an "api-version" header is treated as version 1.0, and version
            // values in the URL or query string are not read. ReportApiVersions adds the supported
            // versions to responses.
            services.AddApiVersioning(delegate (ApiVersioningOptions options)
                {
                    options.DefaultApiVersion = new ApiVersion(1, 0);
                    options.AssumeDefaultVersionWhenUnspecified = true;
                    options.ReportApiVersions = true;
                    options.ApiVersionReader = new HeaderApiVersionReader("api-version");
                    return;
                }).AddApiExplorer(delegate (ApiExplorerOptions options)
                {
                    // The "'v'VVV" format turns version 1.0 into the group name "v1", which
                    // matches the "v1" Swagger document.
                    options.GroupNameFormat = "'v'VVV";
                    options.SubstituteApiVersionInUrl = true;
                    return;
                });
            services.AddSwaggerGen(delegate (Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions c)
            {
                #region swagger options (v1)
                c.SwaggerDoc("v1", new OpenApiInfo
                {
                    Version = "v1",
                    Title = "GarmeVan.Remote.Client",
                    Description = "A simple hybrid REST and gRPC service using ASP.NET Core 5.0"
                });

                // Protobuf Timestamp values appear in the schema as date-time strings, and the
                // example is the UTC time at which the schema is generated.
                c.MapType<Google.Protobuf.WellKnownTypes.Timestamp>(() => new OpenApiSchema
                {
                    Type = "string",
                    Format = "date-time",
                    Example = new OpenApiDateTime(DateTimeOffset.UtcNow)
                });

                c.DescribeAllParametersInCamelCase();
                #endregion
            });
        }

        private const string BasePath = "/SrcService";

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Placed first so the /SrcService prefix is stripped before routing. Controller routes
            // therefore match without it, but the Swagger JSON URL below needs it because the
            // browser requests the full path.
            app.UsePathBase(BasePath);
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                app.UseSwagger();
                app.UseSwaggerUI(delegate (SwaggerUIOptions options)
                {
                    options.SwaggerEndpoint(BasePath + "/swagger/v1/swagger.json", "WebApi v1");
                    return;
                });
            }
            app.UseRouting();
            // Must stay between UseRouting and UseEndpoints so authorization sees the selected
            // endpoint.
            app.UseAuthorization();
            app.UseEndpoints(delegate (IEndpointRouteBuilder endpoints)
            {
                endpoints.MapControllers();
                return;
            });
        }
    }
}
