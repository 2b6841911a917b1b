// Stand-ins for DirectShowLib, DShowNET and the FFDShow API: a filter graph that holds filters by name, the
// filters installed on the machine (by name), and FFDShow's parameter interface, which prints each
// parameter it is set to, as the decoder would show it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public interface IBaseFilter
    {
    }

    public interface IPersistStream
    {
        int Load(IStream pStm);

        int Save(IStream pStm, bool fClearDirty);
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter pFilter, string pName);

        int FindFilterByName(string pName, out IBaseFilter ppFilter);
    }

    public class FilterGraph : IGraphBuilder
    {
        private readonly Dictionary<string, IBaseFilter> filters = new Dictionary<string, IBaseFilter>();

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            filters[pName] = pFilter;
            return 0;
        }

        /// <summary>
        /// Returns 0 and the filter, or VFW_E_NOT_FOUND and null.
        /// </summary>
        public int FindFilterByName(string pName, out IBaseFilter ppFilter)
        {
            return filters.TryGetValue(pName, out ppFilter) ? 0 : unchecked((int)0x80040216);
        }
    }

    /// <summary>
    /// The DirectShow filters registered on the machine, created by name.
    /// </summary>
    public static class InstalledFilters
    {
        private static readonly Dictionary<string, Func<IBaseFilter>> factories = new Dictionary<string, Func<IBaseFilter>>();

        public static void Install(string name, Func<IBaseFilter> factory)
        {
            factories[name] = factory;
        }

        public static IBaseFilter Create(string name)
        {
            Func<IBaseFilter> factory;
            return factories.TryGetValue(name, out factory) ? factory() : null;
        }
    }
}

namespace DShowNET
{
    /// <summary>
    /// MP3D imports this namespace and calls nothing in it.
    /// </summary>
    public static class DsUtils
    {
    }
}

namespace FFDShow
{
    public class FFDShowConstants
    {
        public enum FFDShowDataId
        {
            IDFF_subProps_isStereoscopic
        }
    }

    public class FFDShowAPI
    {
        public void setIntParam(FFDShowConstants.FFDShowDataId param, int value)
        {
            // Finalizers call in while the process shuts down, when the console may already be closed.
            if (!Environment.HasShutdownStarted)
                Console.WriteLine("FFDShow: {0} = {1}", param, value);
        }
    }
}
