/*
 * Declares the Prism PubSubEvent types that act as named channels on an event aggregator.
 * Publishers and subscribers share a channel by resolving the same event type. Types without a
 * generic argument only signal; the others carry a payload of the given type: string, int,
 * WorkoutRecord or double.
 */
using Prism.Events;
using Rhino.ZalriTra.Model;

namespace Rhino.ZalriTra
{
    internal class LoginSuccessEvent : PubSubEvent
    {
    }

    internal class SearchEvent : PubSubEvent<string>
    {
    }

    internal class UpdateUserInfoEvent : PubSubEvent
    {
    }

    internal class AddWorkoutRecordEvent : PubSubEvent
    {
    }

    internal class DeleteWorkoutRecordEvent : PubSubEvent<string>
    {
    }

    internal class DeletePlanEvent : PubSubEvent<int>
    {
    }

    internal class RoomUpdateEvent : PubSubEvent<int>
    {
    }

    internal class UpdateWorkoutRecordEvent : PubSubEvent<WorkoutRecord>
    {
    }

    internal class FirstNavEvent : PubSubEvent<string>
    {
    }

    internal class SecondNavEvent : PubSubEvent<string>
    {
    }

    internal class FilterFtpTest : PubSubEvent
    {
    }

    internal class SettingFtp : PubSubEvent<double>
    {
    }
}
