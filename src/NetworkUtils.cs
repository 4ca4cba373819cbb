/*
 * On start, it logs each network interface's hardware address as hyphen-joined, two-digit hex
 * bytes, each followed by a blank line, and keeps the text in a serialized field.
 */
using System.Net.NetworkInformation;
using UnityEngine;

public class NetworkUtils : MonoBehaviour
{
	[SerializeField]
	string infos = string.Empty;

	void Start()
	{
		ShowNetworkInterfaces();
	}
		
	public void ShowNetworkInterfaces()
	{
		UnityEngine.Debug.LogWarning("ShowNetworkInterfaces start");

		string outInfo = string.Empty;
		NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
		foreach (NetworkInterface adapter in interfaces)
		{
			PhysicalAddress address = adapter.GetPhysicalAddress();
			byte[] bytes = address.GetAddressBytes();
			// Starts as null, which concatenates as empty, so an interface with no address bytes
			// adds only newlines.
			string macAddress = null;
			for (int i = 0; i < bytes.Length; i++)
			{
				// Bytes 0x0A and 0x1B give "0A-1B".
				macAddress = macAddress + string.Format("{0}", bytes [i].ToString("X2"));
				if (i != bytes.Length - 1) {
					macAddress = macAddress + "-";
				}
			}
			outInfo += macAddress + "\n";
			outInfo += "\n";
		}
		UnityEngine.Debug.LogWarning("NET info: " + outInfo);

		infos = outInfo;
	}
}
