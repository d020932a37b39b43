/*
 * Checks a host by ICMP ping, once when activated and then on every timer tick while active. A
 * timer-driven check raises a toast only when the reachable status flips. Overlapping checks are
 * skipped through a flag guarded by a lock.
 */
using System.Net.NetworkInformation;
using System.Timers;
using Microsoft.Toolkit.Uwp.Notifications;

namespace ServiceChecker
{
    public class Pingable : Target
    {
        private readonly Timer _timer;
        private readonly Ping _ping;
        private string _hostNameOrAddress;
        private bool _isPinging;

        public Pingable()
        {
            // AutoReset keeps ticks coming until OnActivate(false) disables the timer; Elapsed is
            // raised on a thread-pool thread.
            _timer = new Timer() { AutoReset = true, Enabled = false };
            _timer.Elapsed += Timer_Elapsed;
            _timer.Stop();
            _ping = new Ping();
        }

        public string HostNameOrAddress
        {
            get => _hostNameOrAddress;
            set => Set(ref _hostNameOrAddress, value);    
        }

        public double Interval
        {
            // The interval lives only in the timer, in milliseconds; System.Timers.Timer throws
            // for zero or negative values.
            get => _timer.Interval;
            set
            {
                _timer.Interval = value;
                this.RaisePropertyChanged();
            }

        }
        public override void OnActivate(bool run)
        {
            if (run)
            {
                // The first ping passes notify false, so the initial status is set without a
                // toast.
                Refresh(false);
            }
            _timer.Enabled = run;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Refresh(true);
        }

        private void Refresh(bool notify)
        {
            // Surement pas le meilleur lock que l'on puisse faire mais pour notre usage cela ira bien :)
            lock (this)
            {
                // If a previous ping is still running, for instance because it takes longer than
                // the interval, this call returns without pinging.
                if (_isPinging) { return; }
                _isPinging = true;
            }
            try
            {
                var isChecked = _ping.Send(HostNameOrAddress).Status == IPStatus.Success;
                if (notify)
                {
                    // Example: previously reachable and now failing shows "<Title> Didn't
                    // pinged."; the same status twice in a row shows nothing.
                    if (isChecked != IsChecked)
                    {
                        var action = isChecked ? "Pinged" : "Didn't pinged";
                        var message = $"{Title} {action}.";
#pragma warning disable CS0618 // Le type ou le membre est obsolète
                        new ToastContentBuilder()
                            .AddArgument("action", "viewConversation")
                            .AddArgument("conversationId", $"Ping{Title}")
                            .AddText(message)
                            .Show();
                    }
                }
                IsChecked = isChecked;
            }
            catch (PingException)
            {
                // A PingException marks the host unreachable, while any other exception leaves the
                // previous status unchanged.
                IsChecked = false;
            }
            catch
            {
            }
            finally
            {
            // Une fois fini, surement encore pire que l'utilisation du lock... :'(
            lock (this)
                {
                _isPinging = false;
                }
            }
        }
    }
}
