// Stand-in for Firebase (push messaging service, not served here): the app and its dependency check, plain
// and in process; the check always finds what it needs.
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available
	}

	public sealed class FirebaseApp
	{
		private static FirebaseApp s_defaultInstance;
		private static readonly object s_lock = new object();

		private FirebaseApp()
		{
		}

		public static FirebaseApp DefaultInstance
		{
			get
			{
				lock (s_lock)
				{
					if (s_defaultInstance == null)
						s_defaultInstance = new FirebaseApp();
					return s_defaultInstance;
				}
			}
		}

		public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
		{
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
