/// <summary>
/// Registers a callback with ScreenFormBase, failing on a negative id, and Apply posts values under
/// that id.
/// </summary>
internal sealed class ValueSlot
{
	public delegate void ValueCallback(uint value);

	private int handlerId;

	public ValueSlot(ValueCallback callback)
	{
		handlerId = ScreenFormBase.RegisterMessageHandler(callback);
		if (handlerId < 0)
		{
			throw new InvalidStateException();
		}
	}

	internal void Apply(uint value)
	{
		ScreenFormBase.PostToWindow(value, handlerId);
	}
}
