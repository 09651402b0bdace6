/*
 * Hosts Worker, as a Windows service when started as one; blocks until shutdown.
 */
using DriverFaceService;

IHost host = Host.CreateDefaultBuilder(args)
    .UseWindowsService()
    .ConfigureServices(services => services.AddHostedService<Worker>())
    .Build();

host.Run();
