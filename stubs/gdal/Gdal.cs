// Stands in for the GDAL C# bindings (OSGeo.GDAL: Gdal, Dataset, Band), which no registry serves.
// Only the members ReadTiff calls; each hands the work to Debian's libgdal (libgdal32) by P/Invoke.
using System;
using System.Runtime.InteropServices;

namespace OSGeo.GDAL
{
    public enum Access { GA_ReadOnly = 0 }

    public enum CPLErr { CE_None = 0, CE_Debug = 1, CE_Warning = 2, CE_Failure = 3, CE_Fatal = 4 }

    public static class Gdal
    {
        internal const string Lib = "libgdal.so.32";

        [DllImport(Lib)] static extern void GDALAllRegister();
        [DllImport(Lib)] static extern IntPtr GDALOpen(string file, Access access);

        public static void AllRegister() { GDALAllRegister(); }

        /// <summary>Null when the file cannot be opened as a raster.</summary>
        public static Dataset Open(string file, Access access)
        {
            IntPtr h = GDALOpen(file, access);
            return h == IntPtr.Zero ? null : new Dataset(h);
        }
    }

    public class Dataset : IDisposable
    {
        [DllImport(Gdal.Lib)] static extern int GDALGetRasterXSize(IntPtr ds);
        [DllImport(Gdal.Lib)] static extern int GDALGetRasterYSize(IntPtr ds);
        [DllImport(Gdal.Lib)] static extern IntPtr GDALGetRasterBand(IntPtr ds, int band);
        [DllImport(Gdal.Lib)] static extern void GDALClose(IntPtr ds);

        IntPtr handle;

        internal Dataset(IntPtr h) { handle = h; }

        public int RasterXSize { get { return GDALGetRasterXSize(handle); } }
        public int RasterYSize { get { return GDALGetRasterYSize(handle); } }

        /// <summary>Bands count from 1; null when there is no such band.</summary>
        public Band GetRasterBand(int band)
        {
            IntPtr h = GDALGetRasterBand(handle, band);
            return h == IntPtr.Zero ? null : new Band(h);
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero) GDALClose(handle);
            handle = IntPtr.Zero;
        }
    }

    public class Band
    {
        // GDALRWFlag GF_Read and GDALDataType GDT_Float32 of gdal.h.
        const int GF_Read = 0, GDT_Float32 = 6;

        [DllImport(Gdal.Lib)]
        static extern CPLErr GDALRasterIO(IntPtr band, int rw, int xOff, int yOff, int xSize, int ySize,
            [Out] float[] buffer, int bufXSize, int bufYSize, int bufType, int pixelSpace, int lineSpace);

        readonly IntPtr handle;

        internal Band(IntPtr h) { handle = h; }

        /// <summary>Reads a window of the band into buffer as floats, row after row.</summary>
        public CPLErr ReadRaster(int xOff, int yOff, int xSize, int ySize, float[] buffer, int buf_xSize, int buf_ySize, int pixelSpace, int lineSpace)
        {
            return GDALRasterIO(handle, GF_Read, xOff, yOff, xSize, ySize, buffer, buf_xSize, buf_ySize, GDT_Float32, pixelSpace, lineSpace);
        }
    }
}
