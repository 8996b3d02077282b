/*
 * Exposes a bindable countdown text. UpdateDate starts counting down to a date when no content is
 * given; otherwise it shows the content and detaches from the countdown. Each tick formats the
 * remaining time, and completion shows zeros and detaches.
 */
using System;
using System.Threading.Tasks;

namespace AgriIot.CountDown
{
    public class CountDownViewModel : BaseViewModel
    {
        private CountDown _countDown;

        private string _countDownTitle;

        public string CountDownTitle
        {
            get => _countDownTitle;
            set => SetProperty(ref _countDownTitle, value);
        }

        public CountDownViewModel()
        {
            _countDown = new CountDown();
        }

        public void UpdateDate(DateTime endDate, string content)
        {
            if (content == null || content.Length == 0)
            {
                _countDown.EndDate = endDate;
                // The returned Task is not awaited here; the override starts the timer and
                // subscribes synchronously.
                LoadAsync();
            }
            else
            {
                CountDownTitle = content;
                // Unsubscribing stops title updates but leaves any running timer going until it
                // expires on its own.
                UnloadAsync();
            }
        }

        public override Task LoadAsync()
        {
            // Each call starts a new device timer and adds the handlers again, and UnloadAsync
            // removes one subscription per handler each time it runs.
            _countDown.Start();
            _countDown.Ticked += OnCountdownTicked;
            _countDown.Completed += OnCountdownCompleted;
            return base.LoadAsync();
        }

        public override Task UnloadAsync()
        {
            _countDown.Ticked -= OnCountdownTicked;
            _countDown.Completed -= OnCountdownCompleted;
            return base.UnloadAsync();
        }

        private void OnCountdownTicked()
        {
            string str = "";
            // Days appear only when non-zero, ahead of hh:mm:ss, which holds just the hours below
            // a day; 1 day 2 h 3 min 4 s gives 1天02:03:04.
            int day = _countDown.RemainTime.Days;
            if (day > 0)
            {
                str = $"{day}天";
            }
            CountDownTitle = str + _countDown.RemainTime.ToString(@"hh\:mm\:ss");
        }

        public void OnCountdownCompleted()
        {
            // Completed fires when 1 second or less remains, so the title is set to zeros rather
            // than formatted from RemainTime.
            CountDownTitle = "00:00:00";
            UnloadAsync();
        }
    }
}
