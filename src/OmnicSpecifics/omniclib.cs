/*
 * Parses the fixed-layout headers of a two-file library and decodes single masked text records.
 * OmLibHeader reads the data-file header through LoadFromStream and then the text-file header
 * through LoadFromStream2, a sequence tracked by m_loadState, and every header value is
 * fixed-width text read at an absolute byte offset. Both passes build OmLibFieldInfo lists whose
 * IDs give a field type when divided by 100 and whose Offset accumulates each type's byte size.
 * GetLibEntry then uses the text field list, m_xorValue and the date flags to decode one record
 * into an OmLibEntry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;

using DataContainers;

namespace OmnicSpecifics
{
	#region OmLibFieldInfo class

	#pragma warning disable 414		//Suppression of a warning about a private variable assigned but never used.

	/// <summary>
	/// One field descriptor from a header: ID is the 6-character numeric code whose hundreds give
	/// the field type, and Offset is the running byte position of the field within a record, summed
	/// from the sizes of the fields listed before it.
	/// </summary>
	class OmLibFieldInfo
	{	
		public	int		ID;
		public	int		Offset;
		public	string	Name;

		/// <summary>
		/// Only the character, real and integer types (ID/100 of 1, 2 or 3) count as not internal;
		/// ID 205 gives type 2 and false, while ID 611 gives 6, and any other quotient such as 0 or
		/// 9 gives true.
		/// </summary>
		public	bool	isInternalField
		{
			get
			{
				int	realType = this.ID/100;

				switch ( realType )
				{
					case OmLibHeader.AP36_CHARACTER:		//	internal type = text (0)
						return false;
 
					case OmLibHeader.AP36_REAL:		//	internal type = float (4)
						return false;

					case OmLibHeader.AP36_INTEGER:		//	internal type = short (2)
						return false;

					default:
						return true;
				}
			}
		}

	}

	#pragma warning restore 414

	#endregion

    #region OmLibEntry class

	/// <summary>
	/// Holds one decoded record; GetLibEntry adds one string to m_fieldText per text-header field,
	/// in m_TXfieldList order.
	/// </summary>
	class OmLibEntry
	{	
		public	bool		m_isDeleted;
		public	ArrayList	m_fieldText;

		public OmLibEntry()
		{
			this.m_fieldText = new ArrayList();
		}
    }

    #endregion

    #region OmLibHeader object

    /// <summary>
    /// Holds everything parsed from both headers, plus the mask and field list needed to decode
    /// records, so both load calls have to finish before GetLibEntry is used on a record stream.
    /// </summary>
    public class OmLibHeader
    {
        #region library header

        /// <summary>
        /// Data-header layout: each field is fixed-width text at an absolute byte offset, and each
        /// POS is the previous POS plus its LEN, so widening any LEN moves every later field.
        /// </summary>
        private const int AP36_DATA_HDR_SIZE_POS = 0;
        private const int AP36_DATA_HDR_SIZE_LEN = 8;

        private const int AP36_DATA_COMPANY_POS = AP36_DATA_HDR_SIZE_POS + AP36_DATA_HDR_SIZE_LEN;      // 8
        private const int AP36_DATA_COMPANY_LEN = 82;

        private const int AP36_DATA_COPYRIGHT_POS = AP36_DATA_COMPANY_POS + AP36_DATA_COMPANY_LEN;     // 90
        private const int AP36_DATA_COPYRIGHT_LEN = 82;

        private const int AP36_DATA_LIBTITLE_POS = AP36_DATA_COPYRIGHT_POS + AP36_DATA_COPYRIGHT_LEN;  // 172
        private const int AP36_DATA_LIBTITLE_LEN = 82;

        private const int AP36_DATA_VERSION_POS = AP36_DATA_LIBTITLE_POS + AP36_DATA_LIBTITLE_LEN;     // 254
        private const int AP36_DATA_VERSION_LEN = 12;

        private const int AP36_DATA_SERIAL_POS = AP36_DATA_VERSION_POS + AP36_DATA_VERSION_LEN;   // 266
        private const int AP36_DATA_SERIAL_LEN = 12;

        private const int AP36_DATA_NUM_SPECTRA_POS = AP36_DATA_SERIAL_POS + AP36_DATA_SERIAL_LEN;   // 278
        private const int AP36_DATA_NUM_SPECTRA_LEN = 12;

        private const int AP36_DATA_RECORD_SIZE_POS = AP36_DATA_NUM_SPECTRA_POS + AP36_DATA_NUM_SPECTRA_LEN; // 290
        private const int AP36_DATA_RECORD_SIZE_LEN = 12;

        private const int AP36_DATA_PTR_SIZE_POS = AP36_DATA_RECORD_SIZE_POS + AP36_DATA_RECORD_SIZE_LEN;    // 302
        private const int AP36_DATA_PTR_SIZE_LEN = 8;

        private const int AP36_DATA_BLANK_FILES_POS = AP36_DATA_PTR_SIZE_POS + AP36_DATA_PTR_SIZE_LEN;	  // 310
        private const int AP36_DATA_BLANK_FILES_LEN = 8;

        private const int AP36_DATA_XAXIS_TYPE_POS = AP36_DATA_BLANK_FILES_POS + AP36_DATA_BLANK_FILES_LEN;      // 318
        private const int AP36_DATA_XAXIS_TYPE_LEN = 8;

        private const int AP36_DATA_YAXIS_TYPE_POS = AP36_DATA_XAXIS_TYPE_POS + AP36_DATA_XAXIS_TYPE_LEN;        // 326
        private const int AP36_DATA_YAXIS_TYPE_LEN = 8;

        private const int AP36_DATA_WORD_SIZE_POS = AP36_DATA_YAXIS_TYPE_POS + AP36_DATA_YAXIS_TYPE_LEN;  // 334  
        private const int AP36_DATA_WORD_SIZE_LEN = 8;

        private const int AP36_DATA_RESOLUTION_POS = AP36_DATA_WORD_SIZE_POS + AP36_DATA_WORD_SIZE_LEN; // 342  
        private const int AP36_DATA_RESOLUTION_LEN = 8;

        private const int AP36_DATA_NDP_POS = AP36_DATA_RESOLUTION_POS + AP36_DATA_RESOLUTION_LEN;      // 350  
        private const int AP36_DATA_NDP_LEN = 8;

        private const int AP36_DATA_START_FREQ_POS = AP36_DATA_NDP_POS + AP36_DATA_NDP_LEN;	          // 358  
        private const int AP36_DATA_START_FREQ_LEN = 12;

        private const int AP36_DATA_END_FREQ_POS = AP36_DATA_START_FREQ_POS + AP36_DATA_START_FREQ_LEN;  // 370  
        private const int AP36_DATA_END_FREQ_LEN = 12;

        private const int AP36_DATA_FREQ_BREAK_POS = AP36_DATA_END_FREQ_POS + AP36_DATA_END_FREQ_LEN;   // 382  
        private const int AP36_DATA_FREQ_BREAK_LEN = 12;

        private const int AP36_DATA_SPACING1_POS = AP36_DATA_FREQ_BREAK_POS + AP36_DATA_FREQ_BREAK_LEN; // 394  
        private const int AP36_DATA_SPACING1_LEN = 12;

        private const int AP36_DATA_SPACING2_POS = AP36_DATA_SPACING1_POS + AP36_DATA_SPACING1_LEN;    // 406  
        private const int AP36_DATA_SPACING2_LEN = 12;

        private const int AP36_DATA_NUM_FIELDS_POS = AP36_DATA_SPACING2_POS + AP36_DATA_SPACING2_LEN;  // 418  
        private const int AP36_DATA_NUM_FIELDS_LEN = 6;

        /// <summary>
        /// Field descriptors start here as 28-byte entries, a 6-character code followed by a
        /// 22-character name, so entry k sits at 424 + 28*k.
        /// </summary>
        private const int AP36_DATA_FIELDS_POS = AP36_DATA_NUM_FIELDS_POS + AP36_DATA_NUM_FIELDS_LEN;  // 424  

        private const int AP36_DATA_FIELDS_LEN = 580;  // 1004 - 424

        private const int AP36_DATA_FIELD_CODE_LEN = 6;
        private const int AP36_DATA_FIELD_TEXT_LEN = 22;

        private const int AP36_DATA_NUM_DELETED_POS = AP36_DATA_FIELDS_POS + AP36_DATA_FIELDS_LEN;   //	1004  
        private const int AP36_DATA_NUM_DELETED_LEN = 12;

        private const int AP36_DATA_DEMO_POS = AP36_DATA_NUM_DELETED_POS + AP36_DATA_NUM_DELETED_LEN;	//  1016
        private const int AP36_DATA_DEMO_LEN = 2;

        private const int AP36_DATA_PCIR_POS = AP36_DATA_DEMO_POS + AP36_DATA_DEMO_LEN;			//  1018
        private const int AP36_DATA_PCIR_LEN = 4;

        private const int AP36_DATA_PADDING_POS = AP36_DATA_PCIR_POS + AP36_DATA_PCIR_LEN;		//	1022
        private const int AP36_DATA_PADDING_LEN = 1;

        private const int AP36_DATA_XOR_POS = AP36_DATA_PADDING_POS + AP36_DATA_PADDING_LEN; 	    //	1023
        private const int AP36_DATA_XOR_LEN = 1;

        /// <summary>
        /// The library type lies at the 1024-byte mark, so LoadFromStream reads it only when the
        /// header size says the header extends past that point.
        /// </summary>
        private const int AP36_DATA_LIBTYPE_POS = AP36_DATA_XOR_POS + AP36_DATA_XOR_LEN;	    //	1024
        private const int AP36_DATA_LIBTYPE_LEN = 8;

        #endregion

        #region text header

        private const int AP36_TEXT_HDR_SIZE_POS = 0;
        private const int AP36_TEXT_HDR_SIZE_LEN = 8;

        /// <summary>
        /// Text header: four 82-byte comment lines start at 290 and fill 328 bytes, ending where
        /// the 6-character field count begins at 618.
        /// </summary>
        private const int AP36_TEXT_COMMENTS_POS = 290;
        private const int AP36_TEXT_COMMENTS_LEN = 328;

        private const int AP36_TEXT_COMMENT_LINE_LEN = 82;
        private const int AP36_TEXT_COMMENT_LINE_NUM = 4;

        private const int AP36_TEXT_NUM_FIELDS_POS = AP36_TEXT_COMMENTS_POS + AP36_TEXT_COMMENTS_LEN;  //  618

        private const int AP36_TEXT_NUM_FIELDS_LEN = 6;

        private const int AP36_TEXT_FIELDS_POS = AP36_TEXT_NUM_FIELDS_POS + AP36_TEXT_NUM_FIELDS_LEN; //  624

        private const int AP36_TEXT_FIELDS_LEN = 380;  //	1004 - 624

        private const int AP36_TEXT_FIELD_CODE_LEN = 6;
        private const int AP36_TEXT_FIELD_TEXT_LEN = 22;

        /// <summary>
        /// This single byte is the mask XORed with every byte of a text record.
        /// </summary>
        private const int AP36_TEXT_XOR_POS = 1023;
        private const int AP36_TEXT_XOR_LEN = 1;

        #endregion

        #region xor field codes

        /// <summary>
        /// The text header's field count carries these as flag bases: a stored count of at least
        /// 800, 900 or 1000 is reduced by that base and gains one extra field for the time, delete
        /// or difference-header column.
        /// </summary>
        private const int AP36_TIMEFIELD = 800;
        private const int AP36_DELETEFIELD = 900;
        private const int AP36_DIFFHEADERFIELD = 1000;
        #endregion

        #region data field type

        /// <summary>
        /// Type codes are the hundreds of a field ID (ID / FIELD_TEXT_ENTRY), so ID 205 is
        /// AP36_REAL and 611 is AP36_ADDRESS.
        /// </summary>
        internal const int AP36_CHARACTER = 1;
        internal const int AP36_REAL = 2;
        internal const int AP36_INTEGER = 3;
        internal const int AP36_SPECTRAL = 4;
        internal const int AP36_CODE = 5;
        internal const int AP36_ADDRESS = 6;

        #endregion

        #region old style lib format constants

        private const int AP11_TYPE_SEARCH   	= 0;
        private const int AP11_TYPE_COMPARE 	= 1;
        private const int AP11_TYPE_SCRAPBK	    = 2;
        private const int AP11_TYPE_TQUANT 		= 3;
        private const int AP11_TYPE_INTEGRA		= 4;
        private const int AP11_TYPE_TQCOMPARE 	= 5;
        private const int AP11_TYPE_QCHECK 		= 6;
        private const int AP11_EXTRACTEDLIB     = 10;

        #endregion

        /// <summary>
        /// Caps how many data-header descriptors LoadFromStream builds, whatever count the header
        /// states.
        /// </summary>
        private const int MAX_OMLIB_FIELDS = 32;

        // Field grouping (for both DT and TX)
        private const int FIELD_TEXT_ENTRY = 100;

        // TX field codelets types
        private const int FIELD_SPNAME = 101;				

        // DT field codelets types
        private const int FIELD_DATETIME = 102;			

        // FIELD_SPDATA_POINTER is used for both DT and TX
        private const int FIELD_SPDATA_POINTER = 611;	

        // types and localization are about node record at the beginning of data file
        private	const int AP36_SPECTRUM_OFFSET		= 0;		// byte offset from beginning of node record

        // types and localization are about node record at the beginning of text file
        private const int AP36_TEXT_PTR_OFFSET		= 0;		// byte offset from beginning of node record
        internal const int AP36_DELETED_OFFSET		= 4;		// entry is deleted (0 = not deleted; 1 = deleted by 'del')

        internal const int NICPRM_PERCENTTRAN_AXIS     = 16;    // obsolete
        internal const int NICPRM_ABSORBANCE_AXIS      = 17;    // obsolete

        // Parsed members from both text and data header
        public int m_headersize;
        /// <summary>
        /// Header size from the first 8 bytes of the text file, kept beside m_headersize from the
        /// data file.
        /// </summary>
        public int m_headerTXsize;

        public bool m_isUserType;
        public bool m_isQuantType;
        public bool m_isNoAppl;

        // Data header (from Y attribute panel)
        public string m_title;			//Library Title
        public string m_copyright;
        public string m_company;

        /// <summary>
        /// m_numDeletedSpectra is read only for version 2.0 and later and is 0 otherwise.
        /// </summary>
        public int m_numSpectra;
        public int m_numDeletedSpectra;

        //Begin Point of the range (numPoints)
        public double m_rangeStart;	

        //End Point of the range (numPoints)
        public double m_rangeEnd;	

        /// <summary>
        /// Taken from the first spacing field at offset 394.
        /// </summary>
        public double m_dataSpacing;

        public int m_numPoints;

        /// <summary>
        /// m_dataFormat is read from the Y-axis field and m_dataType from the X-axis field.
        /// </summary>
        public int m_dataFormat;
        public int m_dataType;

        /// <summary>
        /// Bytes per point; multiplied by m_numPoints it gives the size of a spectral field in a
        /// record.
        /// </summary>
        public int m_dataResolution;

        public string m_version;
        /// <summary>
        /// Raw count from the data header; at most MAX_OMLIB_FIELDS descriptors are built from it.
        /// </summary>
        public int    m_numDTFields;

        /// <summary>
        /// After LoadFromStream2 this holds the real field count with any flag base removed, and
        /// GetLibEntry uses it as its loop bound.
        /// </summary>
        public int m_numTXFields;

        // Text header
        internal List<OmLibFieldInfo> m_TXfieldList;
        internal List<OmLibFieldInfo> m_DTfieldList;

        public string m_comments;

        /// <summary>
        /// Stays 0 when the record-size field begins with a NUL byte.
        /// </summary>
        public long m_recordSize;
        public int  m_libType;

        /// <summary>
        /// Read from byte 1023 of the text header; GetLibEntry XORs it with every byte it reads,
        /// including length bytes.
        /// </summary>
        public Byte m_xorValue;

        /// <summary>
        /// At most one of these is set, chosen by the largest base the raw text field count
        /// reaches.
        /// </summary>
        public bool m_hasFieldDiffHeader;
        public bool m_hasFieldDelete;
        public bool m_hasFieldTime;

        //
        // This is for size control over old OMNIC libs
        //
        public bool		m_oldStyleFormat;
        /// <summary>
        /// Set only by ExtractVerInfo from file names such as sea150; GetLibEntry keeps date fields
        /// as raw text when old style holds and there is no difference header.
        /// </summary>
        public int		m_oldStyleVersion;
        /// <summary>
        /// Numeric version from the first whitespace-separated token of the version field, parsed
        /// with invariant culture.
        /// </summary>
        public double	m_decVersion;

        //
        // LoadFromStream() and LoadFromStream2() must to be called each exactly once.

        // So track their status with:
        private int m_loadState;

        // Special abridged-read mode.
        internal bool m_modeAbridged;

        // To enable char type conversions.
        internal Encoding m_charEncoder;

        // .NET serves the ANSI code pages only once their provider is registered.
        static OmLibHeader()
        {
            // Because a static constructor runs before any instance exists, the provider is in
            // place before the constructor or GetStrField looks up an ANSI code page.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public OmLibHeader()
        {
            this.m_DTfieldList = new List<OmLibFieldInfo>();
            this.m_TXfieldList = new List<OmLibFieldInfo>();
            // Text fields in GetLibEntry are decoded with the current culture's ANSI code page, so
            // the same file can yield different text under another culture.
            this.m_charEncoder = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);
        }

        // Enable OmLib to read helpful, but non-essential parts of the library, or do it quickly
        // including the DT flat fields and TX fields.
        internal void SetLoadOptions(int optValues)
        {
            // A BitArray built from one int numbers its bits from the least significant, so
            // loadOpts[0] is the value's lowest bit.
            BitArray loadOpts = new BitArray(new int[] { optValues });

            // Abridged mode holds only when bits 1, 3, 14, 17 and 19 are set and bits 0, 2, 8, 10,
            // 12, 20 and 21 are clear; other bits do not matter, so 0xA400A gives true and 0xA400B
            // gives false.
            this.m_modeAbridged  = !loadOpts[0];
            this.m_modeAbridged &= !loadOpts[21];
            this.m_modeAbridged &= loadOpts[3];
            this.m_modeAbridged &= !loadOpts[12];
            this.m_modeAbridged &= loadOpts[17];
            this.m_modeAbridged &= !loadOpts[10];
            this.m_modeAbridged &= !loadOpts[8];
            this.m_modeAbridged &= !loadOpts[2];
            this.m_modeAbridged &= loadOpts[14];
            this.m_modeAbridged &= loadOpts[19];
            this.m_modeAbridged &= loadOpts[1];
            this.m_modeAbridged &= !loadOpts[20];
        }

        #region Load data header



        /// <summary>
        /// Reads the data-file header by seeking to absolute offsets, so the stream must be
        /// seekable with the header at position 0; it must be the first of the two load calls and
        /// runs only once, and a malformed numeric field throws from the parse helpers.
        /// </summary>
        internal void LoadFromStream(Stream s)
        {
            // Validate execution flow.
            if (this.m_loadState != 0)
            {
                throw new InvalidOperationException("LoadFromStream() has already been called.");
            }

            // The state moves to 1 before any parsing, so a call that throws part-way still blocks
            // a second LoadFromStream but lets LoadFromStream2 proceed.
            this.m_loadState++;

            this.m_headersize    = GetIntField(s,AP36_DATA_HDR_SIZE_POS,AP36_DATA_HDR_SIZE_LEN);
            m_title              = GetStrField(s,AP36_DATA_LIBTITLE_POS,AP36_DATA_LIBTITLE_LEN);
            m_company            = GetStrField(s,AP36_DATA_COMPANY_POS,AP36_DATA_COMPANY_LEN);
            m_copyright          = GetStrField(s,AP36_DATA_COPYRIGHT_POS,AP36_DATA_COPYRIGHT_LEN);
            m_numSpectra         = GetIntField(s,AP36_DATA_NUM_SPECTRA_POS,AP36_DATA_NUM_SPECTRA_LEN);
            m_numPoints          = GetIntField(s,AP36_DATA_NDP_POS,AP36_DATA_NDP_LEN);
            m_rangeStart         = GetDblField(s,AP36_DATA_START_FREQ_POS,AP36_DATA_START_FREQ_LEN);
            m_rangeEnd           = GetDblField(s,AP36_DATA_END_FREQ_POS,AP36_DATA_END_FREQ_LEN);
            m_version            = GetStrField(s,AP36_DATA_VERSION_POS,AP36_DATA_VERSION_LEN);
            m_dataSpacing        = GetDblField(s,AP36_DATA_SPACING1_POS,AP36_DATA_SPACING1_LEN);
            m_dataFormat         = GetIntField(s,AP36_DATA_YAXIS_TYPE_POS,AP36_DATA_YAXIS_TYPE_LEN);
            m_dataType           = GetIntField(s,AP36_DATA_XAXIS_TYPE_POS,AP36_DATA_XAXIS_TYPE_LEN);
            m_dataResolution     = GetIntField(s,AP36_DATA_RESOLUTION_POS,AP36_DATA_RESOLUTION_LEN);
            m_numDTFields        = GetIntField(s,AP36_DATA_NUM_FIELDS_POS,AP36_DATA_NUM_FIELDS_LEN);
            m_recordSize         = GetLongField(s,AP36_DATA_RECORD_SIZE_POS,AP36_DATA_RECORD_SIZE_LEN);

            // Split(null) splits on whitespace, so a version field of " 2.10 beta" yields "2.10"
            // and m_decVersion 2.1; a non-numeric first token throws FormatException.
            string[] verTokens	 = m_version.Trim().Split(null);
            m_decVersion		 = double.Parse(verTokens[0], CultureInfo.InvariantCulture);

            // Headers older than version 2.0 get a deleted count of 0 without reading offset 1004.
            if (m_decVersion >= 2.0)
            {
                m_numDeletedSpectra  = GetIntField(s, AP36_DATA_NUM_DELETED_POS,AP36_DATA_NUM_DELETED_LEN);
            }
            else
            {
                m_numDeletedSpectra = 0;
            }


            // With a 1032-byte header the type field at 1024 is read; a 1024-byte header leaves
            // m_libType at 0.
            if (m_headersize > AP36_DATA_LIBTYPE_POS)
            {
                m_libType		 = GetIntField(s,AP36_DATA_LIBTYPE_POS,AP36_DATA_LIBTYPE_LEN);
            }
            else
            {
                m_libType		 = 0;
            }

            // The substring tests are case-sensitive, so the vendor names only count when spelled
            // with exactly this casing.
            this.m_isUserType		=  true;
            this.m_isUserType		&= m_copyright.IndexOf("Nicolet")<0;
            this.m_isUserType		&= m_copyright.IndexOf("Thermo")<0;
            
            this.m_isQuantType		= (m_copyright.IndexOf("Nicolet Quant")>=0);
            
            this.m_isNoAppl			= (m_copyright.IndexOf("Application")>=0);

            //
            //	Get DT fieldList[]
            //
            int max_nfields = Math.Min(this.m_numDTFields, MAX_OMLIB_FIELDS);

            // Offsets accumulate the record size of each preceding field: IDs 101, 205, 402 and
            // 611 with resolution 4 and 1000 points get offsets 0, 0, 4 and 4004.
            int fieldSize	= AP36_DATA_FIELD_CODE_LEN + AP36_DATA_FIELD_TEXT_LEN; // 28
            int dataOffset  = 0;
            for ( int k=0; k<max_nfields; k++ )
            {		
                OmLibFieldInfo finfo = new OmLibFieldInfo();
                finfo.ID  = GetIntField(s, AP36_DATA_FIELDS_POS + fieldSize*k, AP36_DATA_FIELD_CODE_LEN);
                finfo.Offset = dataOffset;

                this.m_DTfieldList.Add(finfo);

                // Integer division keeps only the hundreds, so every ID from 100 to 199 is a
                // character field.
                int	realType = finfo.ID/FIELD_TEXT_ENTRY;
                switch ( realType )
                {
                    case AP36_CHARACTER:			//	internal type = text (0)
                        dataOffset+=0;
                        break;

                    case AP36_REAL:			//	internal type = float (4)
                        dataOffset+=4;
                        break;

                    case AP36_INTEGER:			//	internal type = short (2)
                        dataOffset+=2;
                        break;

                    case AP36_SPECTRAL:			//	internal type = data
                        // A spectral field spans the whole data block; resolution 4 with 1000
                        // points adds 4000 bytes.
                        dataOffset+=(m_dataResolution * m_numPoints);
                        break;

                    case AP36_CODE:			//	internal type = char (1)
                        dataOffset+=1;
                        break;


                    case AP36_ADDRESS:			//	internal type = long (4)
                        dataOffset+=4;
                        break;

                    // An ID whose quotient is 0 or above 6 aborts the load with
                    // ArgumentOutOfRangeException, after that descriptor was already added to the
                    // list.
                    default:
                        throw new ArgumentOutOfRangeException("field type code");
                }
            }

            // Fill fieldList[] with textual names from 
            char[] SPACEVALUES = new char[] {' '};

            string	fieldName	= "";
            // Each name comes from the 22 bytes after its 6-byte code, with spaces trimmed from
            // both ends, and is stored on the descriptor at the same index.
            for ( int i=0; i<m_numDTFields; i++)
            {												
                int		fieldPos	= AP36_DATA_FIELDS_POS + i*fieldSize;		// 424 + 28*i

                int realType = GetIntField(s, fieldPos, AP36_DATA_FIELD_CODE_LEN)/FIELD_TEXT_ENTRY;
                fieldName=GetStrField(s, fieldPos + AP36_DATA_FIELD_CODE_LEN,AP36_DATA_FIELD_TEXT_LEN);

                fieldName = fieldName.TrimEnd(SPACEVALUES);
                fieldName = fieldName.Trim(SPACEVALUES);

                m_DTfieldList[i].Name  = fieldName;
            }
        }
        #endregion

        #region Load text header

        /// <summary>
        /// Reads the text-file header, also by absolute offsets; it has to follow LoadFromStream
        /// because spectral field sizes here use m_dataResolution and m_numPoints from the data
        /// header.
        /// </summary>
        internal void LoadFromStream2(Stream s)
        {
            // Validate execution flow.
            if (this.m_loadState != 1)
            {
                throw new InvalidOperationException("LoadFromStream() must called first!");
            }

            this.m_loadState++;

            // The mask is read before the other fields, but the header fields themselves are read
            // unmasked; only record decoding applies it.
            this.m_xorValue      = GetByteField(s,AP36_TEXT_XOR_POS);
            this.m_headerTXsize  = GetIntField(s,AP36_TEXT_HDR_SIZE_POS,AP36_TEXT_HDR_SIZE_LEN);

            // The first comment line is only right-trimmed and each later line is right-trimmed
            // and appended after one space, so lines "AB", "", "", "" give "AB" followed by three
            // spaces.
            this.m_comments	     = GetStrField(s,AP36_TEXT_COMMENTS_POS,AP36_TEXT_COMMENT_LINE_LEN);
            this.m_comments      = this.m_comments.TrimEnd(new char[] {' '});

            for (int i=1; i<AP36_TEXT_COMMENT_LINE_NUM; i++)
            {
                string buf		= GetStrField(s, AP36_TEXT_COMMENTS_POS + i*AP36_TEXT_COMMENT_LINE_LEN, AP36_TEXT_COMMENT_LINE_LEN);
                buf				= buf.TrimEnd(new char[] {' '});
                this.m_comments = this.m_comments + " " + buf;
            }

            this.m_numTXFields = GetIntField(s,AP36_TEXT_NUM_FIELDS_POS,AP36_TEXT_NUM_FIELDS_LEN);

            int nfields     = this.m_numTXFields;
            // The checks run from the largest base down: 1003 gives 4 fields with the
            // difference-header flag, 902 gives 3 with the delete flag, 801 gives 2 with the time
            // flag, and 12 stays 12 with no flag.
            if (nfields >= AP36_DIFFHEADERFIELD)
            {
                nfields = nfields - AP36_DIFFHEADERFIELD;
                nfields++;

                this.m_hasFieldDiffHeader = true;
            }
            else
            if (nfields >= AP36_DELETEFIELD)
            {	
                nfields = nfields - AP36_DELETEFIELD;
                nfields++;
                this.m_hasFieldDelete = true;
            } 
            else
            if (nfields >= AP36_TIMEFIELD)
            {	
                nfields = nfields - AP36_TIMEFIELD;
                nfields++;
                this.m_hasFieldTime = true;
            }
            // Overwriting the raw count means GetLibEntry loops over the real number of fields,
            // not the flagged value.
            this.m_numTXFields = nfields;

            //
            //	TX fieldList[]
            //	getting values in the fieldList[i].ID field
            int	codeSize  = AP36_TEXT_FIELD_CODE_LEN + AP36_TEXT_FIELD_TEXT_LEN; // 28
            // Same offset rule as the data fields; here an unknown type aborts after m_numTXFields
            // has already been reduced.
            int dataOffset = 0;
            for ( int i=0; i<nfields; i++ )
            {		
                OmLibFieldInfo finfo = new OmLibFieldInfo();
                finfo.ID  = GetIntField(s, AP36_TEXT_FIELDS_POS + codeSize*i, AP36_TEXT_FIELD_CODE_LEN);
                finfo.Offset = dataOffset;

                this.m_TXfieldList.Add(finfo);

                int	realType = finfo.ID/FIELD_TEXT_ENTRY;
                switch ( realType )
                {
                    case AP36_CHARACTER:		//internal type = text (0)
                        dataOffset+=0;
                        break;

                    case AP36_REAL:		//internal type = float (4)
                        dataOffset+=4;
                        break;

                    case AP36_INTEGER:		//internal type = short (2)
                        dataOffset+=2;
                        break;

                    case AP36_SPECTRAL:		//internal type = data
                        dataOffset+=(m_dataResolution * m_numPoints);
                        break;

                    case AP36_CODE:		//internal type = char (1) 
                        dataOffset+=1;
                        break;

                    case AP36_ADDRESS:		//internal type = long (4)
                        dataOffset+=4;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("field type code");
                }
            }

            //
            // Fill fieldList[] with textual names from 
            char[] SPACEVALUES = new char[] {' '};

            string	fieldName	= "";
            
            // Names are read for exactly nfields entries, matching the descriptors just built, and
            // trimmed of spaces at both ends.
            for ( int i=0; i<nfields; i++)
            {												
                int		fieldPos	= AP36_TEXT_FIELDS_POS + i*codeSize;		// 624 + 28*i

                fieldName = GetStrField(s, fieldPos + AP36_TEXT_FIELD_CODE_LEN,AP36_TEXT_FIELD_TEXT_LEN);
                
                fieldName = fieldName.TrimEnd(SPACEVALUES);
                fieldName = fieldName.Trim(SPACEVALUES);

                this.m_TXfieldList[i].Name  = fieldName;
            }
        }
        #endregion

        #region private GetXxxField(s,pos,len) family: fields extraction from header

        /// <summary>
        /// Gives old-style status only to file names starting with "sea" followed by digits under
        /// 200, the number made of all the digits.
        /// </summary>
        internal void ExtractVerInfo(string libFileName)
        {
            //
            // extract version info (only applicable to old style format libraries)
            //
            string	libFname   = System.IO.Path.GetFileNameWithoutExtension(libFileName).ToLower();

            // The name is lowercased and stripped of its folder and extension, so "SEA150x.lib"
            // becomes "sea150x", its digit run "150" becomes version 150, and old style is set;
            // "sea250" and "seax" leave both fields unchanged.
            if (libFname.StartsWith("sea") && libFname.Length > 3 && char.IsDigit(libFname[3]))
            {
                //
                // version info is in the file name after the "sea"
                //

                string	fns = libFname.Substring(3);

                // extract the digits
                int index = 0;
                while ((index<fns.Length) && char.IsDigit(fns[index]))
                    index++;

                // convert to integer -- the v in v123.
                int vernum = Convert.ToInt32(fns.Substring(0,index));

                // This method never clears the flags, so an earlier old-style result on the same
                // instance stays.
                if (vernum < 200)
                {
                this.m_oldStyleFormat  = true;
                this.m_oldStyleVersion = vernum; 
                }
            }
        }

        /// <summary>
        /// At the end of the stream ReadByte returns -1, which the cast turns into 255.
        /// </summary>
        private static Byte GetByteField(Stream s,int pos)
        {
            s.Position = pos;

            return (Byte)s.ReadByte();
        }

        /// <summary>
        /// Convert.ToInt32 parses with the current culture and accepts surrounding spaces and a
        /// sign, so "  1024  " gives 1024 while an all-space field throws FormatException.
        /// </summary>
        private static int GetIntField(Stream s,int pos,int len)
        {
            return Convert.ToInt32(GetStrField(s,pos,len));
        }

        //
        //	Function	: GetLongField
        //	Page/System	: 3/Omnic
        //  Duty		: Gets a numeric field off a FDE buffer and converts it to long
        //	Arguments	: txtformat point to FDE, fn start pos, fn len 
        //	Return		: the converted value, 0 for an overflow field
        //
        private static long GetLongField(Stream s,int pos, int len)
        {
            // A field whose first character is NUL returns 0 before any parsing; any other text
            // goes through Convert.ToInt32, so the result stays in the Int32 range.
            string fieldStr = GetStrField(s, pos, len);

            // this is to check for the overlow field
            if ( fieldStr[0] == 0x00)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(fieldStr); 
            }
        }

        private static double GetDblField(Stream s,int pos,int len)
        {
            // The decimal mark is normalised before the invariant-culture parse, so a field of "
            // 1,5" becomes 1.5.
            return double.Parse(UpdateDecimal(GetStrField(s,pos,len)), CultureInfo.InvariantCulture);
        }

        //
        //	Function	: UpdateDecimal
        //	Page/System	: 3/Omnic
        //  Duty		: This function changes the period from the user format to the system format
        //  Arguments	: A string
        //	Return		: A string
        //	Remarks		: The main objective of this function is to deal with the users that
        //				  that specify the period as a comma in the global format attribute
        //
        private static string UpdateDecimal(string TextString)
        {

            // newstr starts as the input, so text with no other characters, or with several, comes
            // back unchanged.
            string newstr = TextString;
            int		 chCount = 0;

            foreach (char c in TextString)
            {
                switch (c)
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case ' ':
                    case '-':
                    case '+':
                        break;

                    default:
                        chCount++;
                        break;
                }
            }

            // Exactly one character other than digits, space and signs is taken as the decimal
            // mark and replaced by '.', so "-12,5" becomes "-12.5" and "3.25" stays "3.25";
            // "1,234.5" has two such characters and passes through as is.
            if (chCount==1)
            {
                bool ok = true;
                newstr = "";

                foreach (char c in TextString)
                {
                    ok = true;

                    switch (c)
                    {
                        case '0':
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        case '8':
                        case '9':
                        case ' ':
                        case '-':
                        case '+':
                            break;

                        default:
                            newstr = newstr + ".";
                            ok = false;
                            break;
                    }
                    if (ok)
                    {
                        newstr = newstr + c;
                    }

                }
            }

            return newstr;
        }

        private static string GetStrField(Stream s,int pos, int len)
        {
            // The buffer holds len bytes and fitLength counts the bytes kept, so dropped CR and LF
            // bytes shorten the decoded string instead of leaving gaps.
            Byte[] fieldBytes = new Byte[len];

            // Each read seeks first, so the helpers can be called in any order regardless of where
            // the last one stopped.
            s.Position = pos;

            int ch;

            int fitLength = 0;
            for (int i=0; i<len; i++)
            {
                ch = s.ReadByte();

                switch (ch)
                {
                    case '\r':		case '\n':
                        // Ignore carriage-return and line-feed when reading string-storage.
                        continue;
     
                    default:
                        fieldBytes[fitLength] = (Byte)ch;
                        fitLength++;
                        break;
                }                
            }

            // Uses the same current-culture ANSI code page as m_charEncoder, but looks it up on
            // every call.
            Encoding codePage = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);

            return codePage.GetString(fieldBytes,0,fitLength);
        }

        #endregion

        #region OmLibEntry reader

        private static string GetOmLocalTimeStr(long tmValue)
        {
            const long EPOCH_SHIFT = 2209075200L;

            // Zero means no time and returns a single space; any other value is shifted back by
            // EPOCH_SHIFT seconds and added to the Unix epoch in UTC, so EPOCH_SHIFT + 3600 gives
            // one hour past the epoch, shown in local time in the current culture's format.
            if (tmValue == 0)
            {
                return " ";
            }
            tmValue -= EPOCH_SHIFT;

            DateTime resultVal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            System.TimeSpan duration = new System.TimeSpan(0, 0, 0, (int) tmValue);
          
            resultVal = resultVal + duration;
            return resultVal.ToLocalTime().ToString();
        }

        /// <summary>
        /// Decodes one text record from the stream's current position without seeking, reading
        /// fields in m_TXfieldList order, so the stream must sit at a record's start and ends just
        /// after its last field. Each field adds one string to m_fieldText, giving m_numTXFields
        /// strings in all.
        /// </summary>
        internal OmLibEntry GetLibEntry(Stream s)
        {	
            bool		isExtractedLib	= false;
            OmLibEntry	entry			= new OmLibEntry();

            int			nTxFields = this.m_numTXFields;
            StringBuilder envalue = new StringBuilder();
            for ( int i=0; i<nTxFields; i++)
            {	
                int		nBytes	= 0;

                // The builder is emptied for each field so that each stored string holds only its
                // own field.
                if ( envalue.Length > 0 ){
                    envalue.Remove(0, envalue.Length);
                }

                int fieldCode = this.m_TXfieldList[i].ID;
                switch ( fieldCode )
                {
                    // FIELD_TEXT_ENTRY == 100
                    case FIELD_TEXT_ENTRY:
                    case FIELD_SPNAME:
                        //**************
                        //**TEXT FIELD**
                        //**************
                        nBytes = s.ReadByte() ^ m_xorValue;

                        Byte[] bytes = new Byte[nBytes];

                        for (int j = 0; j < nBytes; j++)
                        {
                            bytes[j] = (Byte)(s.ReadByte() ^ m_xorValue);
                        }
                        envalue.Append(m_charEncoder.GetString(bytes,0,nBytes));
                        break;

                    case FIELD_DATETIME:
                         // this is a date and time field
                        nBytes = s.ReadByte() ^ m_xorValue;

                        for (int j = 0; j < nBytes; j++)
                        {
                            // Date characters are cast one by one rather than decoded through the
                            // code page.
                            envalue.Append((Char)(s.ReadByte() ^ m_xorValue));
                        }

                        // With a difference header only the first date field is converted, as
                        // tab-separated second counts joined with "; ", so "0\t0" gives " ;  ";
                        // later date fields keep the text as read.
                        if (m_hasFieldDiffHeader)
                        {
                            // this is difference header format, i.e. Header, Modified.
                            if ( isExtractedLib ) 
                            {
                                // Skip this one.
                                // In an extracted library format file, the second time field is not xor'd.
                                break;
                            }
                           
                            // first time use this value to set the flag
                            isExtractedLib = true;

                            string[] timeStrs = envalue.ToString().Split(new char[] {'\t'});
                            envalue.Remove(0, envalue.Length);

                            UInt32 tmValue=0;
                            for (int j = 0; j < timeStrs.Length; j++)
                            {
                                if (j != 0) envalue.Append("; ");
                                // Convert.ToUInt32 throws on empty or non-numeric tokens, so a
                                // trailing tab makes the whole record fail.
                                tmValue = Convert.ToUInt32(timeStrs[j]);

                                envalue.Append(GetOmLocalTimeStr(tmValue));
                            }
                        }
                        else if ( !this.m_oldStyleFormat )
                        {
                            // otherwise this is one time value that need to convert.
                            UInt32 tmValue = Convert.ToUInt32(envalue.ToString());
                            envalue.Remove(0, envalue.Length);
                            envalue.Append(GetOmLocalTimeStr(tmValue));
                        }
                        break;
                        
                    // The four unmasked bytes form a little-endian uint printed as lowercase hex
                    // without leading zeros, so bytes 10 27 00 00 give "2710".
                    case FIELD_SPDATA_POINTER:
                        //	no increment for this field, because lbd poiter is always 4 bytes 
                        ushort	x, y, z;

                        x = (ushort)(s.ReadByte()^m_xorValue);
                        y = (ushort)(s.ReadByte()^m_xorValue);
                        z = (ushort)(s.ReadByte()^m_xorValue);
                        
                        uint temp;
                        temp = (uint)( (ushort)(s.ReadByte()^m_xorValue) << 24 );
                        temp |= (uint)( z<<16 );
                        temp |= (uint)( y<<8 );
                        temp |=		   ( x );
                        envalue.AppendFormat("{0:x}", temp);
                        break;
                        
                    default:
                        //*************
                        //**OTHERWISE**
                        //*************
                        nBytes = s.ReadByte() ^ m_xorValue;

                        // Other character-type codes keep their unmasked characters; every other
                        // type records "-" and skips its bytes by moving Position, so the stream
                        // must be seekable.
                        if ( (fieldCode / FIELD_TEXT_ENTRY) == AP36_CHARACTER)
                        {
                            for (int j = 0; j < nBytes; j++)
                            {
                                envalue.Append((Char)(s.ReadByte() ^ m_xorValue));
                            }
                        }
                        else
                        {
                            envalue.Append("-");
                            s.Position+= nBytes;
                        }
                        break;
                }

                entry.m_fieldText.Add(envalue.ToString());
            }

            return (entry);
        }
        #endregion
    }
    #endregion
}
