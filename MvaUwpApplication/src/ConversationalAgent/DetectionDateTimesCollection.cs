/*
 * Records the current time from ITimeService each time AddNew is called, keeping the values in
 * call order until Clear empties the list.
 */
using MvaAppShared;
using System;
using System.Collections.Generic;

namespace MvaUwpApplication.ConversationalAgent
{
    public class DetectionDateTimesCollection : IDetectionDateTimesCollection
    {
        private readonly ITimeService _timeService;
        private readonly List<DateTime> _dateTimes;

        public DetectionDateTimesCollection(ITimeService timeService)
        {
            _timeService = timeService;
            _dateTimes = new List<DateTime>();
        }

        public void AddNew()
        {
            _dateTimes.Add(_timeService.DateTimeNow);
        }

        public void Clear()
        {
            _dateTimes.Clear();
        }

        /// <summary>
        /// ToArray builds a new array on each access, so callers get a snapshot that later AddNew
        /// or Clear calls do not change.
        /// </summary>
        public DateTime[] DateTimes => _dateTimes.ToArray();
    }
}
