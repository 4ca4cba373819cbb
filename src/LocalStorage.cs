using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;


/// <summary>
/// Handles Storing, querying, and clearing data on the device.
/// </summary>
public class LocalStorage {

	//-- Fields ---------------------------------------------------------------

	private string m_persistentDataPath = string.Empty;

	/// <summary>
	/// A null or empty path falls back to Unity's persistent data path through the property setter.
	/// </summary>
	public LocalStorage( string persistentDataPath=null ) {
		PersistentDataPath = persistentDataPath;
	}

	//-- Public ---------------------------------------------------------------

	/// <summary>
	/// All file operations will use this path.
	/// </summary>
	public string PersistentDataPath {
		get { return m_persistentDataPath; }
		// Paths always end in a separator so GetPath can append parts by plain concatenation;
		// "/data" becomes "/data/".
		set { m_persistentDataPath = ( value == null || value.Length == 0 ) ? Application.persistentDataPath : value;
				if ( m_persistentDataPath.Length > 0 && m_persistentDataPath[ m_persistentDataPath.Length - 1 ] != Path.DirectorySeparatorChar ) {
					m_persistentDataPath = m_persistentDataPath + Path.DirectorySeparatorChar;
				} }
	}

	/// <summary>
	/// Returns a full file and path based on the filename and subPath
	/// </summary>
	/// <param name="fileName">
	/// A file name to append to returned path.
	/// </param>
	/// <param name="subPath">
	/// A subpath of persistentDataPath. This can be a single folder or an infinite tree of directories
	///  see persistentDataPath
	/// </param>
	public string GetPath(string subPath=null, string fileName=null) {
		string path = m_persistentDataPath;
		if (subPath != null) {
			int length = subPath.Length;
			if (length > 0) {
				// Leading separators are stripped so the subpath joins the base without doubling
				// one; "/saves" becomes "saves".
				while (subPath.Length > 0 && subPath[0] == Path.DirectorySeparatorChar) {
					subPath = subPath.Substring(1);
				}
				length = subPath.Length;
				if (length > 0) {
					if (fileName != null && fileName.Length > 0) {
						// A separator is added only when missing, so "saves" and "saves/" with
						// "a.dat" both give "saves/a.dat".
						if (subPath[length - 1] != Path.DirectorySeparatorChar) {
							subPath = subPath + Path.DirectorySeparatorChar;
							length += 1;
						}
						subPath = subPath + fileName;
						length += fileName.Length;
					} else {
						// Without a file name, trailing separators are dropped, so base "/data/"
						// with "saves/" gives "/data/saves".
						while (length > 0 && subPath[length - 1] == Path.DirectorySeparatorChar) {
							subPath = subPath.Substring(0, length - 1); // remove trailing separator
							length = subPath.Length;
						}
					}
				}
				if (length > 0)
					path += subPath;
			} else {
				// An empty subpath places the file directly under the base path; a null file name
				// appends nothing.
				path += fileName;
			}
		} else {
			path += fileName;
		}
		return path;
	}

	/// <summary>
	/// Returns whether or not a file exists.
	/// </summary>
	/// <param name="filename">
	/// A filename to append to provided subpath. Corresponds with GetPath;
	/// </param>
	/// <param name="subPath">
	/// A subpath of persistentDataPath. This can be a single folder or an infinite tree of directories
	///  see persistentDataPath
	/// </param>
	public bool DoesFileExist(string filename, string subPath=null) {
		string path = GetPath(subPath, filename);
		return File.Exists( path );
	}

	/// <summary>
	/// Returns whether or not a directory exists.
	/// </summary>
	/// <param name="subPath">
	/// A subpath of persistentDataPath. This can be a single folder or an infinite tree of directories
	///  see persistentDataPath
	/// </param>
	public bool DoesDirectoryExist(string subPath=null) {
		string fullPath = GetPath(subPath);
		// An empty path or a lone separator is reported as existing without asking the file
		// system.
		if ( fullPath.Length != 0 && ! Path.DirectorySeparatorChar.ToString().Equals( fullPath ) ) { // was giving error when trying to check root
			return Directory.Exists( fullPath );
		}
		return true;
	}

	/// <summary>
	/// gets the size of a directory
	/// </summary>
	/// <param name="subPath">
	/// A subpath of persistentDataPath. This can be a single folder or an infinite tree of directories
	///  see persistentDataPath
	/// </param>
	/// <returns>
	/// the size of the directory in bytes or 0 if the directory doesn't exist.
	/// </returns>
	public long GetDirectorySize(string subPath=null) {
		if ( ! DoesDirectoryExist( subPath ) ) {
			return 0;
		}
		string fullPath = GetPath(subPath);
		DirectoryInfo info = new DirectoryInfo( fullPath );
		if ( info == null || ! info.Exists )
			return 0;
		long size = 0;
		// Counts files in every nested directory; the directories themselves add nothing to the
		// total.
		foreach ( FileInfo file in info.GetFiles( "*", SearchOption.AllDirectories ) )
			size += file.Length;
		return size;
	}

	/// <summary>
	/// Deletes an entire directory.
	/// </summary>
	/// <returns>
	/// Whether or not the deletion process has succeeded.
	/// </returns>
	/// <param name='subPath'>
	/// A subpath of persistentDataPath. This can be a single folder or an infinite tree of directories
	///  see persistentDataPath
	/// </param>
	public bool DeleteDirectory(string subPath=null) {
		// A missing directory is reported as a failed deletion rather than a success.
		if ( ! DoesDirectoryExist( subPath ) ) {
			return false;
		}

		string fullPath = GetPath(subPath);
		try {
			// Errors are logged and returned as false instead of being thrown to the caller.
			Directory.Delete( fullPath, true ); // pass 'true' to delete all files and subdirectories
		} catch ( Exception e ) {
			Debug.LogError( "Error deleting " + fullPath + " : " + ( e != null && e.Message != null && e.Message.Length > 0 ? e.Message : "unknown" ) );
			return false;
		}
		return true;
	}

	/// <summary>
	/// Serializes and stores an object temporarily.
	/// </summary>
	/// <returns>
	/// Whether or not the save has succeeded.
	/// </returns>
	/// <param name='obj'>
	/// The object to serialize.
	/// </param>
	/// <param name='filename'>
	/// A filename to use by default it will use obj.ToString(). Corresponds with GetPath;
	/// </param>
	/// <param name='subPath'>
	/// A subpath of persistentDataPath. This can be a single folder or an infinite tree of directories
	///  see persistentDataPath
	/// </param>
	public bool SaveObject<T>(T obj, string filename, string subPath=null) {
		if ( obj == null ) {
			UnityEngine.Debug.LogWarning( "[LocalStorage] Can't save object as null was passed" );
			return false;
		}

		// A null file name defaults to the object's ToString plus ".dat", so an object printing
		// "Player" is stored as "Player.dat".
		if ( filename == null )
			filename = obj + ".dat";

		// The directory is created first because opening the file does not create missing folders.
		string fullPath = GetPath( subPath ); // This will be a directory
		if ( fullPath.Length > 0 && ! Path.DirectorySeparatorChar.ToString().Equals( fullPath ) ) {
			if ( ! Directory.Exists( fullPath ) )
				Directory.CreateDirectory( fullPath );
		}

		fullPath = GetPath( subPath, filename ); // This will be the full filename
		FileStream fileToStoreWith = null;
		try {
			BinaryFormatter bf = new BinaryFormatter();
			// FileMode.Create replaces any existing file of the same name.
			fileToStoreWith = File.Open( fullPath, FileMode.Create );
			bf.Serialize( fileToStoreWith, obj );
			return true;
		}
		catch ( Exception e ) {
			Debug.LogError( "[LocalStorage] There was a problem saving the file " + filename + ": " + e );
			return false;
		}
		finally {
			// Closes the stream on success and on failure alike.
			if ( fileToStoreWith != null ) { fileToStoreWith.Close(); }
		}
	}

	/// <summary>
	/// Returns an instance of an object associated with a filename.
	/// </summary>
	/// <returns>
	/// An instance of the retrieved object.
	/// </returns>
	/// <param name='filename'>
	/// A filename to find. Corresponds with GetPath;
	/// </param>
	/// <param name='subPath'>
	/// A subpath of persistentDataPath. This can be a single folder or an infinite tree of directories
	///  see persistentDataPath
	/// </param>
	public T LoadObject<T> (string filename, string subPath=null) {
		if ( filename == null ) {
			UnityEngine.Debug.LogWarning( "[LocalStorage] Can't load object as null was passed for the filename" );
			return default(T);
		}

		string path = GetPath( subPath, filename );
		if ( ! File.Exists( path ) ) {
			UnityEngine.Debug.LogWarning( "[LocalStorage] Can't load object as the file '" + filename + "' doesn't exist" );
			return default(T);
		}

		T obj = default(T);
		FileStream fileToOpen = null;
		try {
			BinaryFormatter bf = new BinaryFormatter();
			fileToOpen = File.Open( path, FileMode.Open );
			// A stored type that does not match T throws here, and the default value is returned.
			obj = ( T )bf.Deserialize( fileToOpen );
		}
		catch ( Exception e ) {
			Debug.LogError( "[LocalStorage] There was a problem loading the file '" + filename + "': " + e );
			return default(T);
		}
		finally {
			if ( fileToOpen != null ) { fileToOpen.Close(); }
		}

		// A null result is reported separately from read errors.
		if ( obj == null ) {
			Debug.LogError( "[LocalStorage] Couldn't deserialize file: '" + filename + "'; are you sure the type is right?" );
			return default(T);
		}

		return obj;
	}
}
