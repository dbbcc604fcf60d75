/*
 * Sets the three flags inactive, isAggregate and isReceivable on an EventListModel together. Each
 * of the four methods overwrites all three flags, so calling one fully replaces the state left by
 * another.
 */
using UniRx;

public static class EventListModelExtensions
{
    public static void Enable(this EventListModel model)
    {
        model.inactive = false;
        model.isAggregate = false;
        model.isReceivable = false;
    }

    public static void EnableCanReceiveRewards(this EventListModel model)
    {
        model.inactive = false;
        model.isAggregate = false;
        model.isReceivable = true;
    }

    public static void Disable(this EventListModel model)
    {
        model.inactive = true;
        model.isAggregate = false;
        model.isReceivable = false;
    }

    /// <summary>
    /// This is the only state with isAggregate set to true, and it is paired with inactive set to
    /// true.
    /// </summary>
    public static void DisableWaitingForResult(this EventListModel model)
    {
        model.inactive = true;
        model.isAggregate = true;
        model.isReceivable = false;
    }
}
