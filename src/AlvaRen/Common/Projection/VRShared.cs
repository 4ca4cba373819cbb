/*
 * Wraps URL loading behind IUrlRequest in two ways: a blocking System.Net request that has filled
 * Response or Error by the time Load returns, and a Unity WWW request that callers poll through
 * IsDone, which copies out the result once it finishes. Static helpers convert meter-based
 * simulation and XML positions to and from Unity units by swapping and scaling axes. They also
 * shift heading and wind angles by 90 degrees. A regex helper checks the shape of an email
 * address.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

public class VRServiceWebRequest : IUrlRequest
{
	public bool IsDone{ get { return m_isDone; } }
	public string Response{ get { return m_response; } }
	public string Error{ get { return m_error; } }

	
	string m_response = null;
	bool m_isDone = false;


	System.Net.WebRequest m_request;
	string m_error;
	
	public VRServiceWebRequest()
	{
	}


	/// <summary>
	/// Runs synchronously. A non-empty postContent is sent as a UTF-8, form-urlencoded POST body,
	/// otherwise a GET is issued. The body of a success or an error response ends up in Response or
	/// Error respectively.
	/// </summary>
	public void Load(string url, string postContent = null)
	{
		if (url == null || url.Length == 0)
		{
			System.Console.WriteLine("[WebRequestWrapper][Load] No proper url passed");
			return;
		}
		
		m_request = System.Net.WebRequest.Create(url);
		Stream writeStream;
        Stream readStream;

        // An empty string counts as no content, so it produces a GET rather than a POST with an
        // empty body.
        int contentLength = postContent == null ? 0 : postContent.Length;
		if (contentLength > 0)
		{
			m_request.Method = "POST";
			m_request.ContentType = "application/x-www-form-urlencoded";
			byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postContent);
			// Uses the byte count, not the character count, because UTF-8 can use several bytes
			// per character; "é" is one character but two bytes.
			m_request.ContentLength = byteArray.Length;
			writeStream = m_request.GetRequestStream();
			writeStream.Write(byteArray, 0, byteArray.Length);
			writeStream.Close();
		}
		else
		{
			m_request.Method = "GET";
		}

		try
		{
			using (var response = m_request.GetResponse())
			{
				if (response == null)
				{
					System.Console.WriteLine("[WebRequestWrapper][Load] no proper response received");
					return;
				}
				readStream = response.GetResponseStream();
				using (var reader = new StreamReader(readStream))
				{
					m_response = reader.ReadToEnd();
					reader.Close();
				}
				readStream.Close();
				response.Close();
			}
		}
		catch (System.Net.WebException ex)
		{
			// With no response attached, as when no connection could be made, a fixed message
			// becomes Error.
			if (ex.Response == null)
			{
				m_error = "[WebRequestWrapper][Load] error on response";
				System.Console.WriteLine(m_error);
				m_isDone = true;
				return;
			}

			// Error statuses still carry a response, so the server's own body text becomes Error.
			using (var response = ex.Response)
			{
				readStream = response.GetResponseStream();
				using (var reader = new StreamReader(readStream))
				{
					m_error = reader.ReadToEnd();
					System.Console.WriteLine("[WebRequestWrapper][Load] " + m_error);
					reader.Close();
				}
				readStream.Close();
				response.Close();
			}
		}
		m_isDone = true;
	}

	/// <summary>
	/// Aborts any request still held and clears all results, returning the wrapper to its unloaded
	/// state.
	/// </summary>
	public void Dispose()
	{
		if (m_request != null)
		{
			m_request.Abort();
			m_request = null;
		}
		m_error = null;
		m_response = null;
		m_isDone = false;
	}
}

public class VRServiceWWW : IUrlRequest
{
	/// <summary>
	/// The first poll after the WWW finishes moves its error or text into the fields, disposes it
	/// and returns true. Later polls, with m_www now null, report true while either field is set.
	/// Before any Load both fields are null, so it returns false.
	/// </summary>
	public bool IsDone
	{
		get { 
			if (m_www != null)
			{
				if (m_www.isDone)
				{
					// Copies only if nothing was stored yet, so the result is taken from the WWW
					// once.
					if (m_error == null && m_response == null)
					{
						m_error = m_www.error;
						if (m_error == null)
						{
							m_response = m_www.text;
						}
						m_www.Dispose();
						m_www = null;
						return true;
					}
				}
				return false; 
			}
			return m_error != null || m_response != null;
		}
	}
	public string Response{ get { return m_response; } }
	public string Error{ get { return m_error; } }

	
	string m_response = null;
	
	WWW m_www;
	string m_error;
	public VRServiceWWW()
	{
	}

	public void Load(string url, string postContent = null)
	{
		if (url == null || url.Length == 0)
		{
			Debug.Log("[WebRequestWrapper][Load] No proper url passed");
			return;
		}
		
		WWWForm form = null;

		int contentLength = postContent == null ? 0 : postContent.Length;
		if (contentLength > 0)
		{
			form = new WWWForm();
			form.AddField("data", postContent);
		}

		// Only starts the request; completion must be observed through IsDone, and posted content
		// travels as the single form field "data".
		m_www = (form != null) ? new WWW(url, form) : new WWW(url);
	}

	public void Dispose()
	{
		if (m_www != null)
		{
			m_www.Dispose();
			m_www = null;
		}
		
		m_error= null;
		m_response = null;
	}
}

public static class VRIXMLProjection
{
	public static Vector3 ToUnityPosition(Vector2D obrarenPositionMeters, float yMax)
	{
		return ToUnityPosition (obrarenPositionMeters.x, obrarenPositionMeters.y, yMax);
	}

	public static Vector3 ToUnityPosition(Vector2 obrarenPositionMeters, float yMax)
	{
		return ToUnityPosition(obrarenPositionMeters.x, obrarenPositionMeters.y, yMax);
	}

	public static Vector3 ToUnityPosition(this AlvaRen.Common.Config.XmlVector2D obrarenPositionMeters, float yMax)
	{
		return ToUnityPosition((float)obrarenPositionMeters.x, (float)obrarenPositionMeters.y, yMax);
	}

	/// <summary>
	/// X is scaled, height is zero, and Y is mirrored against yMax: with yMax 100 and y 30, z
	/// becomes 70 * MeterToUnityUnits.
	/// </summary>
	public static Vector3 ToUnityPosition(float x, float y, float yMax)
	{
		return new Vector3(x * Constants.MeterToUnityUnits, 0, (yMax - y) * Constants.MeterToUnityUnits);
	}
}

public static class OBRARENSimulationProjection
{
	/// <summary>
	/// Simulation z becomes Unity x and simulation x becomes Unity z, with y staying vertical;
	/// FromUnityPosition reverses this and divides the scale back out.
	/// </summary>
	public static Vector3 ToUnityPosition(this Vector3D obrarenPositionMeters)
	{
		return new Vector3(obrarenPositionMeters.z * Constants.MeterToUnityUnits, obrarenPositionMeters.y * Constants.MeterToUnityUnits, obrarenPositionMeters.x * Constants.MeterToUnityUnits);
	}

	public static Vector3D FromUnityPosition(Vector3 unityPosition)
	{
		return new Vector3D(unityPosition.z / Constants.MeterToUnityUnits, unityPosition.y / Constants.MeterToUnityUnits, unityPosition.x / Constants.MeterToUnityUnits);
	}
	/// <summary>
	/// A 2D Unity point maps x to simulation z and y to simulation x, with zero altitude.
	/// </summary>
	public static Vector3D FromUnityPosition(Vector2 unityPosition)
	{
		return new Vector3D(unityPosition.y / Constants.MeterToUnityUnits, 0, unityPosition.x / Constants.MeterToUnityUnits);
	}
	
	public static Quaternion ToUnityBoatRotation(Vector3D obrarenRotationDegrees)
	{
		return Quaternion.Euler(obrarenRotationDegrees.x, ToUnityBoatHeadingDegrees(obrarenRotationDegrees.y), obrarenRotationDegrees.z);
	}
	
	/// <summary>
	/// Subtracts 90, so a simulation heading of 90 becomes 0 in Unity.
	/// </summary>
	public static float ToUnityBoatHeadingDegrees(this float obrarenHeadingDegrees)
	{
		return obrarenHeadingDegrees - 90;
	}
	
	/// <summary>
	/// Adds 90, the opposite offset to boat headings.
	/// </summary>
	public static float ToUnityWindDirectionDegrees(this float obrarenDirectionDegrees)
	{
		return obrarenDirectionDegrees + 90;
	}
}

namespace AlvaRen.Common.Projection {
	/// <summary>
	/// Uses the same x/z swap as OBRARENSimulationProjection but applies no meter-to-unit scaling.
	/// </summary>
	public class SimulationToCartesian
	{
		
		/// <summary>
		/// converts simulation 3d space to cartesian coordinates
		/// </summary>
		/// <returns>the position 2D.</returns>
		/// <param name="position">Position.</param>
		public static Vector2D ToPosition2D(Vector3D position) {
			// Simulation z comes first and x second, matching Unity's x/z order.
			return new Vector2D(position.z, position.x );
		}
		
		
		/// <summary>
		/// converts to simulation 3D space
		/// </summary>
		/// <returns>The position3 d.</returns>
		/// <param name="position">Position.</param>
		public  static Vector3D ToPosition3D(UnityEngine.Vector3 position){
			// Unity (1, 2, 3) becomes simulation (3, 2, 1).
			return new Vector3D(
				position.z,
				position.y,
				position.x
				);

		}

		/// <summary>
		/// Same swap as ToPosition3D, but the height is dropped.
		/// </summary>
		public static Vector3D ToPosition3DIgnoreAltitude(Vector3 position)
		{
			return new Vector3D(
				position.z,
				0,
				position.x
				);
		}
	}
}

public static class RegexUtils
{
	public static bool IsValidEmail(string email)
	{
		if (string.IsNullOrEmpty(email))
			return false;

		Regex rx = new Regex(@"^([\w\.\-]+)@([\w\-\.]+)(\.(\w){1,4})$");
		Match match = rx.Match(email);
		return match.Success;
	}
}
