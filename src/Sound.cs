using System;
using System.IO;
using System.Runtime.InteropServices;

namespace J_Desktop
{
	/// <summary>
	/// This is a library of methods which make the Windows CE PlaySound API methods
	/// available to Pocket PC application developers.
	/// 
	/// This is a helper class which can be used in any .Net application for Pocket PC.
	/// 
	/// The documentation here is based on information from the Microsoft Windows CE
	/// platform builder documentation.  This is not .Net documentation, it is based
	/// on the Win32 API.  All PInvoke is to native Windows CE API standard methods
	/// which are commonly available to any Pocket PC application.
	/// 
	/// This example should run on all Pocket-PC .Net enabled architectures.
	/// Note that it makes more sense to just use the 'Microsoft.WindowsCE.Forms'
	/// library method 'MessageWindow.PlaySound(String pszSoundName)' but this
	/// example works with bytes instead of disk files.
	/// </summary>
	public class Sound
	{
		#region API Prototypes
		/// <summary>
		/// This is the native ASCII prototype for a CE PlaySound method.
		/// This is documented to one extent at:
		/// http://msdn.microsoft.com/library/en-us/wcemsgen5/html/wce50lrfpcplaysound.asp
		/// </summary>
		/// <param name="szSound">Bytes (or a resource ID) which comprise the multimedia data,
		/// the format is indicated by a combination of <strong>Flags</strong> values.</param>
		/// <param name="hMod">Handle of application instance containing the executable resource,
		/// only used if the <see cref="Flags.SND_RESOURCE"/> enum value is also used</param>
		/// <param name="flags">Flags which determine how the sound should be played, these are
		/// documented below, the <see cref="Flags.SND_MEMORY"/> enum value must be specified
		/// to implement bytes.  The <see cref="Flags.SND_SYNC"/> and <see cref="Flags.SND_ASYNC"/>
		/// flags may only be OR'd with the <see cref="Flags.SND_MEMORY"/> flag not the
		/// <see cref="Flags.SND_FILENAME"/> flag in this method.</param>
		/// <returns>0 on failure</returns>
		[DllImport("CoreDll.DLL", EntryPoint="PlaySound", SetLastError=true)]			
		extern private static int WCE_PlaySound(string szSound, IntPtr hMod, int flags);		

        /// <summary>
        /// This is the native ASCII prototype for a CE PlaySound method.
        /// This is documented to one extent at:
        /// http://msdn.microsoft.com/library/en-us/wcemsgen5/html/wce50lrfpcplaysound.asp
        /// </summary>
        /// <param name="szSound">Bytes (or a resource ID) which comprise the multimedia data,
        /// the format is indicated by a combination of <strong>Flags</strong> values.</param>
        /// <param name="hMod">Handle of application instance containing the executable resource,
        /// only used if the <see cref="Flags.SND_RESOURCE"/> enum value is also used</param>
        /// <param name="flags">Flags which determine how the sound should be played, these are
        /// documented below, the <see cref="Flags.SND_MEMORY"/> enum value must be specified
        /// to implement bytes.  The <see cref="Flags.SND_SYNC"/> and <see cref="Flags.SND_ASYNC"/>
        /// flags may only be OR'd with the <see cref="Flags.SND_MEMORY"/> flag not the
        /// <see cref="Flags.SND_FILENAME"/> flag in this method.</param>
        /// <returns>0 on failure</returns>
        [DllImport("CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true)]
        extern private static int WCE_PlaySoundBytes(byte[] szSound, IntPtr hMod, int flags);
		#endregion
			
		/// <summary>
		/// The sound bytes are stored as bytes instead of a Stream internally, the mechanism provided
		/// will initialize from a Stream.
		/// </summary>
		private byte[] m_soundBytes;

		/// <summary>
		/// Initialize from an embedded resource identifier.
		/// </summary>
		/// <param name="resource">The name of the embedded resource from the current
		/// assembly.  This should be specified as [Namespace].[Resource]
		/// From the current assembly.</param>
		public Sound (string resource)
		{
			// Open the embedded resource as a Stream which points
			// to the binary data representing the media.
			Stream stream = this.GetType ().Assembly.GetManifestResourceStream (resource);
            // GetManifestResourceStream returns null when no resource has this name, and the
            // Length access then throws NullReferenceException. The buffer holds the whole
            // resource as one sound image.
            m_soundBytes = new byte[stream.Length];
            // Length is cast to int, so the resource size must fit in an int.
            stream.Read(m_soundBytes, 0, (int)stream.Length);
            // This constructor opened the stream, so it also closes it.
            stream.Close();
		}
			
		/// <summary>
		/// Initialize from a stream holding the sound data.
		/// </summary>
		/// <param name="stream">A stream with the bytes of a valid media format which can be
		/// played back with PlaySound, no validation is performed on the
		/// content of this stream.</param>
		public Sound (Stream stream)
		{
            // The caller owns this stream, and it stays open. It must support Length, so a
            // non-seekable stream throws NotSupportedException.
            m_soundBytes = new byte[stream.Length];
            // Reading starts at the stream's current position. Play passes these bytes unchanged
            // to PlaySound with SND_MEMORY, so they must form a complete sound image.
            stream.Read(m_soundBytes, 0, (int)stream.Length);
		}

		/// <summary>
		/// Play the media synchornously i.e. block the existing thread until
		/// the media is finished.
		/// </summary>
		public void Play ()
		{
			// Play the data synchronously from memory data in a non-looped way,
			// without waiting if the driver is busy.
            WCE_PlaySoundBytes(m_soundBytes, IntPtr.Zero, (int)(Flags.SND_MEMORY | Flags.SND_NOWAIT));
		}
		
		/// <summary>
		/// This method defines alll flags which can be used for the PlaySound CE native
		/// methods.
		/// Since the PlaySound CE method is not documented in MSDN these are copied here
		/// from Platform Builder documentation.
		/// </summary>
		private enum Flags : int
		{
			/// <summary>
			/// Play the sound synchronously; return after the sound ends.
			/// </summary>
			SND_SYNC  = 0x00,
			/// <summary>
			/// Play the sound asynchronously; return immediately after beginning the sound. 
			/// To terminate an asynchronously played waveform sound, call PlaySound with pszSound set to NULL. 
			/// </summary>
			SND_ASYNC = 0x01,
			/// <summary>
			/// Do not load the sound if the sound cannot be played immediately. 
			/// </summary>
			SND_NODEFAULT = 0x02,
			/// <summary>
			/// The sound event is a pointer to a sound image in memory. This value can be OR'ed with other values. 
			/// This is required for implementing byte data to PlaySound.
			/// </summary>
            SND_MEMORY = 0x04,
			/// <summary>
			/// Play the sound repeatedly until PlaySound is called again with the pszSound parameter set to NULL. 
			/// You must also specify the SND_ASYNC flag to indicate an asynchronous sound event. 
			/// </summary>
			SND_LOOP = 0x08,
			/// <summary>
			/// Do not stop any other sounds that are currently playing. 
			/// </summary>
			SND_NOSTOP = 0x10,
			/// <summary>
			/// Do not wait if the driver is busy; instead, return without playing the sound.
			/// </summary>
			SND_NOWAIT = 0x2000,
			/// <summary>
			/// The sound event parameter is a system-event alias in the registry, not a filename. 
			/// Do not use this value with any other flag. 
			/// </summary>
			SND_ALIAS = 0x10000,
			/// <summary>
			/// The sound event parameter is an alias ID to a system event alias string.
			/// Alias ID 0x80 to 0xFF are reserved for OEM (coredll) use.
			/// See coredll.h reference SND_ALIAS_START.
			/// </summary>
			SND_ALIAS_ID = 0x110000,
			/// <summary>
			/// The sound event is a filename.
			/// </summary>
			SND_FILENAME = 0x20000,
			/// <summary>
			/// The sound event parameter is an executable module handle. Specify SND_RESOURCE
			/// flag if the executable file contains a resource section. 
			/// </summary>
			SND_RESOURCE = 0x40004
		}
	}
}
