/*
 * Gives the current local time through an interface, so callers can be handed a fixed clock.
 */
using System;

namespace MvaAppShared
{
    public interface ITimeService
    {
        DateTime DateTimeNow { get; }
    }

    public class TimeService : ITimeService
    {
        public DateTime DateTimeNow => DateTime.Now;
    }
}
