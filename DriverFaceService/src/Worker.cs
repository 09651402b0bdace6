using DriverFaceService.Servico.Online;

namespace DriverFaceService
{
    /// <summary>
    /// Runs the driver for as long as the service lives.
    /// </summary>
    public class Worker : BackgroundService
    {
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await OnlineControllerFace.GetInstance().IniciarMaquina();
        }
    }
}
