/*
 * Counts down to EndDate on the Xamarin.Forms device timer, updating RemainTime on each tick and
 * raising Ticked, or Completed once the time is nearly up.
 */
using System;
using Xamarin.Forms;

namespace AgriIot.CountDown
{
    public class CountDown : BindableObject
    {
        private TimeSpan _remainTime;
        public event Action Completed;
        public event Action Ticked;

        public DateTime EndDate { get; set; }
        public TimeSpan RemainTime
        {
            get => _remainTime;
            private set
            {
                _remainTime = value;
                OnPropertyChanged(nameof(RemainTime));
            }
        }

        public void Start(int seconds = 1)
        {
            // The first update comes after one interval, not at once. Returning false stops the
            // timer: 1 second or less remaining counts as done, so Completed fires once and that
            // timer ends. Each Start call begins another timer.
            Device.StartTimer(TimeSpan.FromSeconds(seconds), () =>
            {
                RemainTime = EndDate - DateTime.Now;
                var canContinue = RemainTime.TotalSeconds > 1;
                if (canContinue) Ticked?.Invoke();
                else Completed?.Invoke();
                return canContinue;
            });
        }
    }
}
