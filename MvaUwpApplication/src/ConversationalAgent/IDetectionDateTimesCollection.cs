/*
 * Stores detection timestamps: AddNew records one, Clear empties the store, and DateTimes exposes
 * them.
 */
using System;

namespace MvaUwpApplication.ConversationalAgent
{
    public interface IDetectionDateTimesCollection
    {
        void AddNew();
        void Clear();
        DateTime[] DateTimes { get; }
    }
}
