namespace EvnoNor
{
	/// <summary>
	/// Items of GalvaroUnlimitedList are initialised from ElementData and report their widget,
	/// integer height and data.
	/// </summary>
	public interface GalvaroUnlimitedListElement
	{
		void Init(GalvaroUnlimitedList.ElementData data);
		UIWidget GetMainWidget();
		int GetHeight();
		GalvaroUnlimitedList.ElementData GetElement();
	}
}
