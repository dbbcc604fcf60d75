/// <summary>
/// Holds an event list row's id, texts and three state flags.
/// </summary>
public class EventListModel
{
	public string id;
	public string name;
	public string info;
	public bool isAggregate;
	public bool isReceivable;
	public bool inactive;
}
