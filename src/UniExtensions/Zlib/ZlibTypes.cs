/*
 * Declares the option enums and integer constants of a zlib-style compression API. Several
 * CompressionLevel names alias the same number, so NONE and LEVEL0_NONE, BEST_SPEED and
 * LEVEL1_BEST_SPEED, or DEFAULT and LEVEL6_DEFAULT are interchangeable. The flush and result codes
 * follow zlib's own numbering, where negative results are errors and Z_STREAM_END marks the end of
 * the data. A window-bits value of 15 is the largest zlib allows and gives a 32 KB history window.
 * ZlibStreamFlavor is internal, so it is visible only inside this assembly.
 */
namespace UniExtensions.Zlib
{
   public enum CompressionLevel
   {
      NONE                    = 0,
      LEVEL0_NONE             = 0,
      BEST_SPEED              = 1,
      LEVEL1_BEST_SPEED       = 1,
      LEVEL2                  = 2,
      LEVEL3                  = 3,
      LEVEL4                  = 4,
      LEVEL5                  = 5,
      DEFAULT                 = 6,
      LEVEL6_DEFAULT          = 6,
      LEVEL7                  = 7,
      LEVEL8                  = 8,
      BEST_COMPRESSION        = 9,
      LEVEL9_BEST_COMPRESSION = 9,
   }

   public enum CompressionMode
   {
      Compress   = 0,
      Decompress = 1,
   }

   public enum CompressionStrategy
   {
      DEFAULT      = 0,
      FILTERED     = 1,
      HUFFMAN_ONLY = 2,
   }

   public static class ZlibConstants
   {
      public const int Z_NO_FLUSH          = 0;
      public const int Z_PARTIAL_FLUSH     = 1;
      public const int Z_SYNC_FLUSH        = 2;
      public const int Z_FULL_FLUSH        = 3;
      public const int Z_FINISH            = 4;
      public const int WINDOW_BITS_MAX     = 15;
      public const int WINDOW_BITS_DEFAULT = 15;
      public const int Z_OK                = 0;
      public const int Z_STREAM_END        = 1;
      public const int Z_NEED_DICT         = 2;
      public const int Z_STREAM_ERROR      = -2;
      public const int Z_DATA_ERROR        = -3;
      public const int Z_BUF_ERROR         = -5;
   }

   internal enum ZlibStreamFlavor
   {
      ZLIB    = 1950,
      DEFLATE = 1951,
      GZIP    = 1952,
   }
}
