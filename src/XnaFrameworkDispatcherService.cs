/*
 * Pumps the XNA FrameworkDispatcher from a Silverlight DispatcherTimer while the service runs,
 * which XNA audio such as the page's sound player needs. An interval of 333,333 ticks is about
 * 33.3 ms, roughly 30 updates a second, and one update also runs at construction before the timer
 * starts.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Xna.Framework;

namespace VoiceReminder
{
    public class XnaFrameworkDispatcherService : IApplicationService
    {
        private DispatcherTimer timer;

        public XnaFrameworkDispatcherService()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromTicks(333333);
            timer.Tick += new EventHandler(OnTimerTick);
            FrameworkDispatcher.Update();
        }

        void OnTimerTick(object sender, EventArgs args)
        {
            FrameworkDispatcher.Update();
        }

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            timer.Start();
        }

        void IApplicationService.StopService()
        {
            timer.Stop();
        }
    }
}
