// Stand-in for the Java runtime types of .NET for Android (Java.Lang, Java.IO) that the game names.
namespace Java.Lang {
	/// <summary>Base of every Java-side object; here a plain managed object.</summary>
	public class Object {
	}

	public class Throwable : System.Exception {
		public Throwable() { }
		public Throwable(string message) : base(message) { }
	}

	public class Exception : Throwable {
		public Exception() { }
		public Exception(string message) : base(message) { }
	}

	public class RuntimeException : Exception {
		public RuntimeException(string message) : base(message) { }
	}

	/// <summary>Every managed thread is attached to a Java thread of the same id.</summary>
	public class Thread : Object {
		Thread(long id) { Id = id; }
		public long Id { get; }
		public static Thread CurrentThread() { return new Thread(System.Environment.CurrentManagedThreadId); }
	}
}

namespace Java.IO {
	public class File : Java.Lang.Object {
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
		public string AbsolutePath { get; }
	}
}
