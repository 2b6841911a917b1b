/*
 * Wraps a DirectShow filter found in a graph builder by its display name and reads or writes its
 * integer settings by casting it to ISTFConfig and calling GetSTFProperty or SetSTFProperty. Every
 * guarded member first checks Initialized and Processing, and returns a default or does nothing
 * when either check fails; Processing is also raised around each filter call. Init runs from the
 * constructor and from the GraphBuilder and Filter setters unless ManualInitialize is set. The
 * output format and parallax setters raise change events carrying a locally cached old value. The
 * whole filter configuration can be saved to or loaded from a byte array through IPersistStream
 * over an HGLOBAL-backed COM stream.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DShow = DirectShowLib;
using DShowNET;

namespace MP3D.Stereoscopic
{
  public class StereoscopicFilter
  {
    public delegate void FilterPropertyChangedEventHandler(object sender, FilterPropertyChangedEventArgs e);

    /// <summary>
    /// Raised after each write through HorizontalParallax or SetProperty, even when the new value
    /// equals the old one, because no comparison is made.
    /// </summary>
    public event FilterPropertyChangedEventHandler HorizontalParallaxChanged;
    public event FilterPropertyChangedEventHandler OutputFormatChanged;
    public event FilterPropertyChangedEventHandler VerticalParallaxChanged;

    /// <summary>
    /// Passing IntPtr.Zero makes the call allocate its own memory, and fdeleteOnRelease true frees
    /// that memory when the stream is released.
    /// </summary>
    [DllImport("ole32.dll")]
    // ReSharper disable once IdentifierTypo
    private static extern int CreateStreamOnHGlobal(IntPtr hglobal, bool fdeleteOnRelease, out IStream ppstm);

    private DShow.IBaseFilter filter;
    private DShow.IGraphBuilder graphBuilder;
    /// <summary>
    /// Cached copy of the filter value, refreshed by each getter and setter; it supplies OldValue
    /// for the change event and is 0 until first read or written.
    /// </summary>
    private int horizontalParallax;
    private int outputFormat;
    private int verticalParallax;

    public StereoscopicFilter() : this(null)
    {
    }

    public StereoscopicFilter(DShow.IGraphBuilder graphBuilder) : this(graphBuilder, false)
    {
    }

    public StereoscopicFilter(DShow.IGraphBuilder graphBuilder, bool manualInitialize) : this(graphBuilder, null, manualInitialize)
    {
    }

    public StereoscopicFilter(DShow.IGraphBuilder graphBuilder, DShow.IBaseFilter filter) : this(graphBuilder, filter, false)
    {
    }

    // ReSharper disable once FlagArgument
    public StereoscopicFilter(DShow.IGraphBuilder graphBuilder, DShow.IBaseFilter filter, bool manualInitialize)
    {
      // ManualInitialize is forced true so the GraphBuilder and Filter setters below don't each
      // call Init before both fields are assigned; the caller's value is applied afterwards, so
      // Init then runs at most once.
      ManualInitialize = true;
      GraphBuilder = graphBuilder;
      Filter = filter;
      ManualInitialize = manualInitialize;
      if (!ManualInitialize)
        Init();
    }

    public bool Dxva
    {
      get
      {
        // A false here can mean the flag is off or that the filter could not be queried.
        if (!Initialized || Processing)
          return false;

        Processing = true;
        var config = (ISTFConfig) filter;
        int property;
        config.GetSTFProperty(TSTFConfig.PROP_PERFFLAGS, out property);
        var usesDxva = (property & TSTFConfig.PERFFLAGS_USEDXVA2) == TSTFConfig.PERFFLAGS_USEDXVA2;
        Processing = false;

        return usesDxva;
      }
      set
      {
        if (!Initialized || Processing)
          return;

        Processing = true;
        var config = (ISTFConfig) filter;
        int property;
        config.GetSTFProperty(TSTFConfig.PROP_PERFFLAGS, out property);
        // Read-modify-write keeps the other bits of the same property; for instance, if the flag
        // were 4, a current value of 5 becomes 1 when cleared and stays 5 when set.
        property = value ? property | TSTFConfig.PERFFLAGS_USEDXVA2 : property & ~TSTFConfig.PERFFLAGS_USEDXVA2;
        config.SetSTFProperty(TSTFConfig.PROP_PERFFLAGS, property);
        Processing = false;
      }
    }

    public bool Deinterlace
    {
      get
      {
        if (!Initialized || Processing)
          return false;

        Processing = true;
        var config = (ISTFConfig) filter;
        int property;
        config.GetSTFProperty(TSTFConfig.PROP_FLAGS1, out property);
        var usesDeinterlacing = (property & TSTFConfig.FLAGS_DEINTERLACE) == TSTFConfig.FLAGS_DEINTERLACE;
        Processing = false;

        return usesDeinterlacing;
      }
      set
      {
        if (!Initialized || Processing)
          return;

        Processing = true;
        var config = (ISTFConfig) filter;
        int property;
        config.GetSTFProperty(TSTFConfig.PROP_FLAGS1, out property);
        // Same pattern as Dxva, applied to a different property id, so the other bits of
        // PROP_FLAGS1 are preserved.
        property = value ? property | TSTFConfig.FLAGS_DEINTERLACE : property & ~TSTFConfig.FLAGS_DEINTERLACE;
        config.SetSTFProperty(TSTFConfig.PROP_FLAGS1, property);
        Processing = false;
      }
    }

    public DShow.IBaseFilter Filter
    {
      get
      {
        return filter;
      }
      set
      {
        filter = value;
        // Init keeps a non-null filter as given; assigning null with a graph present makes Init
        // look the filter up by name again.
        if (!ManualInitialize)
          Init();
      }
    }

    public DShow.IGraphBuilder GraphBuilder
    {
      get
      {
        return graphBuilder;
      }
      set
      {
        graphBuilder = value;
        if (!ManualInitialize)
          Init();
      }
    }

    public int HorizontalParallax
    {
      get
      {
        if (!Initialized || Processing)
          return 0;

        Processing = true;
        var config = (ISTFConfig) filter;
        // The out argument writes straight into the cache field, so each read also refreshes the
        // old value used by the next change event.
        config.GetSTFProperty(TSTFConfig.PROP_ADJUSTHORIZONTALLY, out horizontalParallax);
        Processing = false;

        return horizontalParallax;
      }
      set
      {
        if (!Initialized || Processing)
          return;

        Processing = true;
        var config = (ISTFConfig) filter;
        config.SetSTFProperty(TSTFConfig.PROP_ADJUSTHORIZONTALLY, value);
        Processing = false;
        // The event fires before the cache is updated, so OldValue is the previously cached number
        // and NewValue is the one just written.
        OnHorizontalParallaxChanged(horizontalParallax, value);
        horizontalParallax = value;
      }
    }

    /// <summary>
    /// Becomes true only when Init ran with a non-null graph builder and ended with a non-null
    /// filter.
    /// </summary>
    public bool Initialized { get; private set; }

    // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Global
    public bool ManualInitialize { get; set; }

    public int OutputFormat
    {
      get
      {
        if (!Initialized || Processing)
          return 0;

        Processing = true;
        var config = (ISTFConfig) filter;
        config.GetSTFProperty(TSTFConfig.PROP_METHOD, out outputFormat);
        Processing = false;

        return outputFormat;
      }
      set
      {
        if (!Initialized || Processing)
          return;

        Processing = true;
        var config = (ISTFConfig) filter;
        config.SetSTFProperty(TSTFConfig.PROP_METHOD, value);
        Processing = false;
        OnOutputFormatChanged(outputFormat, value);
        outputFormat = value;
      }
    }

    /// <summary>
    /// Public, so a caller can hold it true; while it is true, every guarded property and method
    /// returns its default without touching the filter.
    /// </summary>
    public bool Processing { get; set; }

    /// <summary>
    /// Unlike the output format and parallax, changes here raise no event and are not cached.
    /// </summary>
    public int SourceFormat
    {
      get
      {
        if (!Initialized || Processing)
          return 0;

        Processing = true;
        int property;
        var config = (ISTFConfig) filter;
        config.GetSTFProperty(TSTFConfig.PROP_LAYOUT, out property);
        Processing = false;

        return property;
      }
      set
      {
        if (!Initialized || Processing)
          return;

        Processing = true;
        var config = (ISTFConfig) filter;
        config.SetSTFProperty(TSTFConfig.PROP_LAYOUT, value);
        Processing = false;
      }
    }

    public bool SupportsDxva
    {
      get
      {
        if (!Initialized || Processing)
          return false;

        Processing = true;
        var config = (ISTFConfig) filter;
        int property;
        config.GetSTFProperty(TSTFConfig.PROP_PERFFLAGS, out property);
        // A read-only bit of the same property that Dxva uses.
        var supportsDxva = (property & TSTFConfig.PERFFLAGS_DXVA2SUPPORTED) == TSTFConfig.PERFFLAGS_DXVA2SUPPORTED;
        Processing = false;

        return supportsDxva;
      }
    }

    public int VerticalParallax
    {
      get
      {
        if (!Initialized || Processing)
          return 0;

        Processing = true;
        var config = (ISTFConfig) filter;
        config.GetSTFProperty(TSTFConfig.PROP_ADJUSTVERTICALLY, out verticalParallax);
        Processing = false;

        return verticalParallax;
      }
      set
      {
        if (!Initialized || Processing)
          return;

        Processing = true;
        var config = (ISTFConfig) filter;
        config.SetSTFProperty(TSTFConfig.PROP_ADJUSTVERTICALLY, value);
        Processing = false;
        OnVerticalParallaxChanged(verticalParallax, value);
        verticalParallax = value;
      }
    }

    public bool DecreaseHorizontalParallax()
    {
      if (!Initialized)
        return false;

      // Moves the value by a fixed step of 16, so 32 becomes 16. The result depends only on
      // Initialized: true is returned even when Processing turned the read and write into no-ops.
      HorizontalParallax = HorizontalParallax - 16;
      return true;
    }

    public bool DecreaseVerticalParallax()
    {
      if (!Initialized)
        return false;

      VerticalParallax = VerticalParallax - 16;
      return true;
    }

    /// <summary>
    /// Raw access by property id. The try/finally resets Processing even if the filter call throws.
    /// A blocked call returns 0, which looks the same as a stored 0.
    /// </summary>
    public int GetProperty(int propertyId)
    {
      if (!Initialized || Processing)
        return 0;

      Processing = true;
      int property;
      var config = (ISTFConfig) filter;
      try
      {
        config.GetSTFProperty(propertyId, out property);
      }
      finally
      {
        Processing = false;
      }

      return property;
    }

    public bool IncreaseHorizontalParallax()
    {
      if (!Initialized)
        return false;

      HorizontalParallax = HorizontalParallax + 16;
      return true;
    }

    public bool IncreaseVerticalParallax()
    {
      if (!Initialized)
        return false;

      VerticalParallax = VerticalParallax + 16;
      return true;
    }

    /// <summary>
    /// FindFilterByName writes the field directly through out, which bypasses the Filter setter and
    /// so avoids calling Init again from inside Init. Without a graph builder the result stays
    /// false even when a filter was supplied.
    /// </summary>
    public bool Init()
    {
      Initialized = false;
      if (graphBuilder != null)
      {
        if (Filter == null)
          graphBuilder.FindFilterByName("3dtv.at Stereo Transformation", out filter);

        Initialized = Filter != null;
      }
      return Initialized;
    }

    /// <summary>
    /// Only a null buffer throws. Failures while creating the stream, casting to IPersistStream or
    /// loading are caught and reported as false. Initialized is not checked.
    /// </summary>
    public bool LoadFilterConfig(byte[] config)
    {
      if (config == null)
        throw new ArgumentException("the buffer is not initialised");

      var error = false;
      IStream stream = null;
      try
      {
        var hResult = CreateStreamOnHGlobal(IntPtr.Zero, true, out stream);
        Marshal.ThrowExceptionForHR(hResult);

        stream.Write(config, config.Length, IntPtr.Zero);
        // Writing leaves the stream position at the end, so it is moved back to the start (origin
        // 0, STREAM_SEEK_SET) before Load reads from it.
        stream.Seek(0, 0, IntPtr.Zero);

        hResult = ((DShow.IPersistStream) filter).Load(stream);
        Marshal.ThrowExceptionForHR(hResult);
      }
      catch
      {
        error = true;
      }
      finally
      {
        if (stream != null)
          Marshal.ReleaseComObject(stream);
      }

      return !error;
    }

    /// <summary>
    /// Throws when the filter is null or does not implement IPersistStream; any later failure
    /// returns null instead of throwing.
    /// </summary>
    public byte[] SaveFilterConfig()
    {
      if (filter as DShow.IPersistStream == null)
        throw new ArgumentException("The supplied filter does not implement IPersistStream");

      byte[] configData;
      IStream stream = null;
      try
      {
        var hResult = CreateStreamOnHGlobal(IntPtr.Zero, true, out stream);
        Marshal.ThrowExceptionForHR(hResult);

        // The true argument asks the filter to clear its dirty flag after saving.
        hResult = (filter as DShow.IPersistStream).Save(stream, true);
        Marshal.ThrowExceptionForHR(hResult);

        System.Runtime.InteropServices.ComTypes.STATSTG statstg;
        // The stream size in cbSize becomes the buffer length, and the stream is rewound because
        // Save leaves the position at the end.
        stream.Stat(out statstg, 0);
        stream.Seek(0L, 0, IntPtr.Zero);

        configData = new byte[(int) statstg.cbSize];
        stream.Read(configData, (int) statstg.cbSize, IntPtr.Zero);
      }
      catch
      {
        configData = null;
      }
      finally
      {
        if (stream != null)
          Marshal.ReleaseComObject(stream);
      }

      return configData;
    }

    public bool SetProperty(int propertyId, int propertyValue)
    {
      if (!Initialized || Processing)
        return false;

      // The output format and parallax ids go through their properties so the change events fire
      // and the caches update. Other ids are written directly, with no event.
      if (propertyId == TSTFConfig.PROP_METHOD)
      {
        OutputFormat = propertyValue;
        return true;
      }

      if (propertyId == TSTFConfig.PROP_ADJUSTHORIZONTALLY)
      {
        HorizontalParallax = propertyValue;
        return true;
      }

      if (propertyId == TSTFConfig.PROP_ADJUSTVERTICALLY)
      {
        VerticalParallax = propertyValue;
        return true;
      }

      // For any other id the value is written as is, with no event, no cache update and no check
      // of the filter's result.
      Processing = true;
      var config = (ISTFConfig) filter;
      try
      {
        config.SetSTFProperty(propertyId, propertyValue);
      }
      finally
      {
        Processing = false;
      }

      return true;
    }

    /// <summary>
    /// Handlers run synchronously on the setter's thread, and only when at least one handler is
    /// attached.
    /// </summary>
    protected void OnHorizontalParallaxChanged(int oldValue, int newValue)
    {
      if (HorizontalParallaxChanged != null)
        HorizontalParallaxChanged(this, new FilterPropertyChangedEventArgs
        {
          OldValue = oldValue,
          NewValue = newValue
        });
    }

    protected void OnOutputFormatChanged(int oldValue, int newValue)
    {
      if (OutputFormatChanged != null)
        OutputFormatChanged(this, new FilterPropertyChangedEventArgs
        {
          OldValue = oldValue,
          NewValue = newValue
        });
    }

    protected void OnVerticalParallaxChanged(int oldValue, int newValue)
    {
      if (VerticalParallaxChanged != null)
        VerticalParallaxChanged(this, new FilterPropertyChangedEventArgs
        {
          OldValue = oldValue,
          NewValue = newValue
        });
    }
  }

  /// <summary>
  /// OldValue comes from the wrapper's cache rather than from the filter, so it is 0 if the
  /// property was never read or written through this object.
  /// </summary>
  public class FilterPropertyChangedEventArgs : EventArgs
  {
    public int NewValue { get; set; }
    public int OldValue { get; set; }
  }
}
