/*
 * Locates a library's paired text and data files and reads either its header or one entry from
 * them. getLbHeader builds an OmLibHeader by loading the data header from the .lbd file first and
 * then the text header from the .lbt file, the order OmLibHeader enforces, and closes each stream
 * even when parsing throws. makeObj hands the entry lookup to LbScanner and returns null when the
 * library fails validation or does not open.
 */
using System;
using System.IO;

using OmnicSpecifics;

using DataContainers;

namespace DataFileIO
{
	public class LbReader
	{
        public static OmLibHeader getLbHeader(String fn)
        {
            // Both companion names come from fn whatever extension it has, so "a.xyz" and "a.lbd"
            // both lead to "a.lbt" and "a.lbd".
            string lbtFile = Path.ChangeExtension(fn, "lbt");
            string lbdFile = Path.ChangeExtension(fn, "lbd");

            // Both companion files must exist; if either is absent the caller gets null rather
            // than an exception.
            if (!(File.Exists(lbtFile) && File.Exists(lbdFile)))
            {
                return null;
            }

            // Get header info
            OmLibHeader retRec = new OmLibHeader();

            FileStream lbd = new FileStream(lbdFile,FileMode.Open,FileAccess.Read);
            try
            {
                // The data header has to load before the text header; swapping these two reads
                // makes LoadFromStream2 throw InvalidOperationException.
                retRec.LoadFromStream(lbd);
            }
            finally
            {
                lbd.Close(); lbd.Dispose(); lbd = null;
            }

            FileStream lbt = new FileStream(lbtFile,FileMode.Open,FileAccess.Read);
            try
            {
                retRec.LoadFromStream2(lbt);
            }
            finally
            {
                lbt.Close(); lbt.Dispose(); lbt = null;
            }

            return retRec;
        }

        public static IRSpectra makeObj(String fn, int idx)
        {
            IRSpectra retRec = null;

            if (LbScanner.isValidLib(fn))
            {
                LbScanner  scanner = new LbScanner();
                if (scanner.Open(fn))
                {
                    // Close runs even when GetEntryAt throws, and a failed validity check or Open
                    // leaves retRec null.
                    try
                    {
                        retRec = scanner.GetEntryAt(idx);
                    }
                    finally
                    {
                        scanner.Close();
                    }
                }
            }
            return retRec;
        }
    }
}
