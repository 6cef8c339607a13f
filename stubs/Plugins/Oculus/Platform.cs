// Stand-in of the Oculus Platform SDK: the entitlement check always completes with an error (no Oculus service here); results are delivered on Request.RunCallbacks.
using System.Collections.Generic;

namespace Oculus.Platform {
	public static class Core {
		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// appId is ignored and no platform is started; only the flag is set, unlike the SDK's
		/// Initialize.
		/// </summary>
		public static void Initialize(string appId = null) {
			IsInitialized = true;
		}
	}

	public static class Entitlements {
		public static Request IsUserEntitledToApplication() {
			return new Request(new Message("The Oculus Platform service is not available; the user's entitlement could not be verified."));
		}
	}

	public class Message {
		public delegate void Callback(Message message);

		readonly string error;

		internal Message(string error) {
			this.error = error;
		}

		public bool IsError {
			get { return error != null; }
		}

		public string GetErrorMessage() {
			return error;
		}
	}

	public class Request {
		static readonly List<Request> pending = new List<Request>();
		readonly Message result;
		Message.Callback callback;

		internal Request(Message result) {
			this.result = result;
		}

		public Request OnComplete(Message.Callback callback) {
			this.callback = callback;
			pending.Add(this);
			return this;
		}

		public static void RunCallbacks() {
			Request[] ready = pending.ToArray();
			pending.Clear();
			foreach (Request request in ready) request.callback(request.result);
		}
	}
}
