namespace PmaActions
{
	using HutongGames.PlayMaker;

	/// <summary>
	/// A scene component that PlayMaker actions (RefBase) register with while their state is
	/// active, so the component can send them its events.
	/// </summary>
	public interface IRefObject
	{
		void AddPmaAction(FsmStateAction action);

		void RemovePmaAction(FsmStateAction action);
	}
}
