// Stand-in for DirectShow's system device enumerator and the video devices connected to the machine.
// Which devices are connected is this stand-in's one setting, the environment variable STANDIN_VIDEO_DEVICES:
// friendly names separated by ';' (unset: one "USB Video Device"; empty: none). Each device's capture filter
// is a stand-in camera (Camera.cs). These four classes derive from the COM class of ComObject.il, so that
// Mono's Marshal.ReleaseComObject takes them, and register how Mono creates them (../shared/DESIGN.md).
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	public class CreateDevEnum : ComObject, ICreateDevEnum
	{
		static CreateDevEnum()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(DeviceMoniker.NewUnknown);
		}

		public int CreateClassEnumerator(Guid category, out IEnumMoniker monikers, CDef flags)
		{
			string[] names = (Environment.GetEnvironmentVariable("STANDIN_VIDEO_DEVICES") ?? "USB Video Device")
				.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			// Any category other than video input devices yields S_FALSE and no enumerator here,
			// whereas the system enumerator lists the devices of any category that has some.
			monikers = category == FilterCategory.VideoInputDevice && names.Length > 0 ? new DeviceMonikers(names) : null;
			return monikers == null ? HResult.S_FALSE : HResult.S_OK;
		}
	}

	class DeviceMonikers : ComObject, IEnumMoniker
	{
		readonly string[] names;
		int next;

		static DeviceMonikers()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(DeviceMoniker.NewUnknown);
		}

		public DeviceMonikers(string[] names)
		{
			this.names = names;
		}

		public int Next(int celt, IMoniker[] rgelt, IntPtr pceltFetched)
		{
			int fetched = 0;
			for (; fetched < celt && next < names.Length; fetched++)
			{
				rgelt[fetched] = new DeviceMoniker(names[next++]);
			}
			if (pceltFetched != IntPtr.Zero)
			{
				Marshal.WriteInt32(pceltFetched, fetched);
			}
			return fetched < celt ? HResult.S_FALSE : HResult.S_OK;
		}

		/// <summary>
		/// Skip, Reset and Clone throw NotImplementedException here, though a real moniker
		/// enumerator supports them.
		/// </summary>
		public int Skip(int celt) => throw new NotImplementedException();
		public void Reset() => throw new NotImplementedException();
		public void Clone(out IEnumMoniker ppenum) => throw new NotImplementedException();
	}

	class DeviceMoniker : ComObject, IMoniker
	{
		readonly string name;

		static DeviceMoniker()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(NewUnknown);
		}

		public DeviceMoniker(string name)
		{
			this.name = name;
		}

		// The IUnknown that Mono asks for when it creates one of these COM objects
		internal static IntPtr NewUnknown(IntPtr aggregator) => Marshal.GetIUnknownForObject(new object());

		public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult)
		{
			Marshal.ThrowExceptionForHR(HResult.Query(new CaptureFilter(name), riidResult, out ppvResult));
		}

		public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj)
		{
			Marshal.ThrowExceptionForHR(HResult.Query(new DeviceProperties(name), riid, out ppvObj));
		}

		/// <summary>
		/// Of IMoniker only BindToObject and BindToStorage work here; the rest throw, unlike a
		/// device's system moniker, which answers calls such as GetDisplayName.
		/// </summary>
		public void GetClassID(out Guid pClassID) => throw new NotImplementedException();
		public int IsDirty() => throw new NotImplementedException();
		public void Load(IStream pStm) => throw new NotImplementedException();
		public void Save(IStream pStm, bool fClearDirty) => throw new NotImplementedException();
		public void GetSizeMax(out long pcbSize) => throw new NotImplementedException();
		public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) => throw new NotImplementedException();
		public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) => throw new NotImplementedException();
		public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) => throw new NotImplementedException();
		public int IsEqual(IMoniker pmkOtherMoniker) => throw new NotImplementedException();
		public void Hash(out int pdwHash) => throw new NotImplementedException();
		public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) => throw new NotImplementedException();
		public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out System.Runtime.InteropServices.ComTypes.FILETIME pFileTime) => throw new NotImplementedException();
		public void Inverse(out IMoniker ppmk) => throw new NotImplementedException();
		public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) => throw new NotImplementedException();
		public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) => throw new NotImplementedException();
		public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) => throw new NotImplementedException();
		public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) => throw new NotImplementedException();
		public int IsSystemMoniker(out int pdwMksys) => throw new NotImplementedException();
	}

	class DeviceProperties : ComObject, IPropertyBag
	{
		readonly string name;

		static DeviceProperties()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(DeviceMoniker.NewUnknown);
		}

		public DeviceProperties(string name)
		{
			this.name = name;
		}

		public int Read(string propName, out object pVar, object errorLog)
		{
			// Only FriendlyName is found here; a real device's property bag also holds entries
			// such as CLSID and DevicePath.
			pVar = propName == "FriendlyName" ? name : null;
			return pVar == null ? HResult.E_INVALIDARG : HResult.S_OK;
		}
	}
}
