// Stands in for the hosted-data web service: answers <site>/index.php, where svc and tsk choose the
// call, from the query string or the form as the add-in's web services send them.
// Start: dotnet run --project stubs/HostedDataServer -- --urls http://127.0.0.1:5080
// and point the add-in at it with JALLENEX_SITE=http://127.0.0.1:5080/chs/v1 (any site path works).
// Uploads are kept in the folder given by --Uploads, by default "uploads" beside the server's dll.
using HostedDataServer;
using Microsoft.AspNetCore.Http.Features;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
builder.Services.Configure<FormOptions>(options => options.MultipartBodyLengthLimit = long.MaxValue);
var app = builder.Build();

var service = new HostedDataService(builder.Configuration["Uploads"] ?? Path.Combine(AppContext.BaseDirectory, "uploads"));

app.Run(async context =>
{
    var request = context.Request;
    if (!request.Path.HasValue || !request.Path.Value.EndsWith("/index.php"))
    {
        context.Response.StatusCode = StatusCodes.Status404NotFound;
        return;
    }

    // GET calls send their parameters in the query string, POST calls in the form (multipart for uploads).
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    string Parameter(string name) => (string?)form?[name] ?? (string?)request.Query[name] ?? string.Empty;

    var reply = service.Handle(Parameter("svc"), Parameter("tsk"), Parameter, form?.Files["Filedata"]);
    await context.Response.WriteAsJsonAsync(reply, HostedDataService.Json);
});

app.Run();
