/*
 * Event arguments that carry a single Pendency to the handlers of the event raising them.
 */
using DriverFaceBrimeno.Entity.Pendencys;
using System;

namespace DriverFaceBrimeno.Service
{
    public class NotificarPendenciaSenior : EventArgs
    {
        public Pendency Pendency { get; set; }

        public NotificarPendenciaSenior(Pendency pendency)
        {
            Pendency = pendency;
        }
    }
}
