// Stand-in for the host's start: builds the demo store web application with the plug-in loaded.
using Nop.Web;

var builder = WebApplication.CreateBuilder(args);
builder.AddHost();
var app = builder.Build();
await app.StartHostAsync();
app.Run();

public partial class Program { }
