// Stand-in for the shop's REST API, which is not part of this repository.
// It keeps JSON records in memory, one collection per first URL segment (MonAn, ChiTietMonAn, TheLoai, ...):
//   GET /api/{collection}        the list (MonAn: each dish with its chiTietMonAns, each with its thuongHieu)
//   GET /api/{collection}/{id}   one record, 404 where none
//   POST /api/{collection}       stores the record, with a new Guid where it has no id; 409 where the id exists
//   PUT /api/{collection}        replaces the record with the same id; 404 where none
// Start: dotnet run --project stubs/ApiStub --urls http://127.0.0.1:5080 [--seed seed.json]
using System.Text.Json.Nodes;
using ApiStub;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton<Store>();

var app = builder.Build();
var store = app.Services.GetRequiredService<Store>();
if (app.Configuration["seed"] is string seed)
{
    store.Load(Path.Combine(app.Environment.ContentRootPath, seed));
}

app.MapGet("/api/{collection}", (string collection) => Results.Json(store.List(collection)));
app.MapGet("/api/{collection}/{id}", (string collection, string id) =>
    store.Find(collection, id) is JsonObject record ? Results.Json(record) : Results.NotFound());
app.MapPost("/api/{collection}", (string collection, JsonObject record) =>
    store.Add(collection, record) is JsonObject added ? Results.Json(added, statusCode: 201) : Results.Conflict());
app.MapPut("/api/{collection}", (string collection, JsonObject record) =>
    store.Replace(collection, record) ? Results.Json(record) : Results.NotFound());

app.Run();
