// Stand-in for the game server: in-memory minimal API on 127.0.0.1 (routes join as they are written).
var builder = Microsoft.AspNetCore.Builder.WebApplication.CreateBuilder(args);
var app = builder.Build();
app.Run();
