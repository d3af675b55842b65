using UnityEngine;

/// <summary>
/// Keeps an object's local position and rotation the same on every peer.
/// </summary>
[AddComponentMenu("Network/Network Transform")]
public class NetworkTransform : MonoBehaviour
{
	/// <summary>
	/// The owner writes its transform and the other peers read it, in the same order.
	/// </summary>
	public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		Vector3 position = transform.localPosition;
		Quaternion rotation = transform.localRotation;

		stream.Serialize(ref position);
		stream.Serialize(ref rotation);

		if (stream.isReading)
		{
			transform.localPosition = position;
			transform.localRotation = rotation;
		}
	}
}
