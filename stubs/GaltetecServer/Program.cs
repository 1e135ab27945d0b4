// Replacement (stand-in) for the tasks web API: the entry point (dotnet run --project stubs/GaltetecServer -- --urls http://127.0.0.1:5080).
var app = GaltetecServer.ServerApp.Build(args);
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Galtetec stand-in server listening on " + string.Join(", ", app.Urls)));
app.Run();
