using UnityEngine;
using UniSense;

namespace DualSenseSample.Inputs
{
	/// <summary>
	/// Behaviour that holds a reference to the DualSense HID device
	/// </summary>
	public abstract class AbstractDualSenseBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Set on connect and cleared to null on disconnect, so readers must check for null.
		/// </summary>
		public DualSenseGamepadHID DualSense { get; set; }

		#region Input system callbacks

		internal virtual void OnConnect(DualSenseGamepadHID dualSense)
		{
			DualSense = dualSense;
		}

		internal virtual void OnDisconnect()
		{
			DualSense = null;
		}

		#endregion
	}

}
