// API server stand-in: replaces the company's counting API server. Start it with
//   dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5077 [--seed path/seed.json]
Sayim.ApiServer.SayimApiServer.Create(args).Run();
