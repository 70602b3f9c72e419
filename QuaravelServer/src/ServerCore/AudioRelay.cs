/*
 * Relays audio frames among a set of sink connections held in a locked list. AddSink, app and
 * ClearSinks edit that list and set a change flag. SendAudioBlock rebuilds a cached copy of the
 * list only when that flag is set, then forwards the frame to every sink except the sender and
 * those for which HasPendingId reports the sender's qm. Removal also stamps lastActivityTick,
 * which e() uses to report idle seconds while the list is empty.
 */
using System;
using System.Collections.Generic;

using Quaravel;
using Quaravel.Server.Library;
using Quaravel.Database;
using Quaravel.Tools;
using Quaravel.API;

namespace ServerCore
{
	public abstract class AudioRelay
	{
		List<ClientConnection2> sinks = new List<ClientConnection2>();
		protected ClientServer aph;
		protected SvServer api;
		protected int lastActivityTick;

		/// <summary>
		/// Copy of sinks used by SendAudioBlock so that sending runs without holding the lock; it
		/// is refreshed whenever sinksChanged is set.
		/// </summary>
		private List<ClientConnection2> sinkSnapshot;
		private bool sinksChanged;

		public AudioRelay( ClientServer v, SvServer w ) 
		{
			api = w;
			aph = v;
			lastActivityTick = Environment.TickCount;
		}

		public int A() {
			int v;

			lock( sinks ) {	
				v = sinks.Count;
			}

			return v;
		}

		public bool ContainsSink( ClientConnection2 v ) {
			bool w;

			lock( sinks ) {
				w = sinks.Contains(v);
			}

			return w;
		}

		public void ClearSinks() {
			lock( sinks ) {
				sinks.Clear();
				sinksChanged = true;
			}
		}

		public ClientConnection2 apo( int v ) {
			ClientConnection2 w;

			lock( sinks ) {
				w = sinks[v];
			}

			return w;
		}

		public void AddSink( ClientConnection2 v ) {
			lock( sinks ) {
				// Duplicates are ignored and leave the change flag untouched.
				if( !sinks.Contains(v) ) {
					sinks.Add(v);
					sinksChanged = true;
				}
			}
		}

		public void app( ClientConnection2 v ) {
			lock( sinks ) {
				if( sinks.Contains(v) ) {
					sinks.Remove(v);
					lastActivityTick = Environment.TickCount;
					sinksChanged = true;
				}
			}
		}

		public void z() {
			// Ends only once DisconnectSink removes the given sink from the list, for example via
			// app.
			while( sinks.Count > 0 ) {
				this.DisconnectSink( sinks[0] );
			}
		}

		public abstract void DisconnectSink( ClientConnection2 v );

		public List<ClientConnection2> apn() {
			List<ClientConnection2> v;

			lock( sinks ) {
				v = new List<ClientConnection2>(sinks);
			}

			return v;
		}

		public int e() {
			if( sinks.Count > 0 ) {
				return 0;
			}
			else {
				// Whole seconds since the last removal; a last tick of 5000 and a current tick of
				// 12500 give 7.
				return ( Environment.TickCount - lastActivityTick ) / 1000;
			}
		}

		public virtual void OnFrameReceived( ulong v, ClientConnection2 w ) {
			SendAudioBlock( v, w );
		}

		public virtual void SendAudioBlock( ulong v, ClientConnection2 w ) {
			Logger x = api.GetLog();

			if( sinksChanged == true || sinkSnapshot == null ) {
				sinkSnapshot = apn();
				sinksChanged = false;
			}

			if( sinkSnapshot.Count == 0 ) {
				return;
			}

			try {				
				for( int y = sinkSnapshot.Count, z = 0; z < y; z++ ) {
					ClientConnection2 @as = sinkSnapshot[z];
								
					if( @as != w && !@as.HasPendingId(w.GetUserData().qm) ) {
						try {
							@as.SendPackage(v);
						}
						catch( Exception by ) {
							SvServer.LogException(by);
							x.LogDebug( this.aph.GetId(), "Sink.run() : ERROR: " + by.Message );
						}
					}
				}
			}
			catch( Exception @do ) {
				SvServer.LogException(@do);
				x.LogDebugException( this.aph.GetId(), "Sink.run() : FATAL ERROR while sending audio block : " + @do.Message );
			}
		}
	}
}
