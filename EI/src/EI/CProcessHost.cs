/*
 * Calls remote services through a helper EICommunicator process over a local named pipe, and
 * exposes DataTable-based blocks with array-style accessors. CProcessHost launches the helper on
 * the first call. For each call it then opens a fresh pipe connection, writes a 40-byte header
 * plus the body, and reads the reply until the server ends the stream. EIBlock is a DataTable
 * whose proxy fields wrap its rows and columns, so callers can write block.colvalue[m, n] or
 * block.colname[i]. EIEIBlock reads a table by ordinal from an EIInfo's DataSet and caches column
 * and value arrays on first access.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO.Pipes;
using System.IO;

namespace EI
{
    public class CProcessHost
    {
        /// <summary>
        /// Stays null until the first CallService. Nothing here clears it, so later calls reuse the
        /// pipe name without launching the helper again.
        /// </summary>
        private Process _childProcess = null;
        private string _pipeName;
        private string _address;
        private string _midType;
        private string _charSet;

        public string ServerName { get; set; }
        public string ServerDescription { get; set; }


        public CProcessHost(string serverName, string serverDesc, string serverInfo)
        {
            ServerName = serverName;
            ServerDescription = serverDesc;

            // serverInfo needs at least three comma-separated parts: address, mid type and
            // charset. Extra parts are ignored, and fewer parts throw IndexOutOfRangeException.
            string[] serverInfos = serverInfo.Split(',');
            _address = serverInfos[0];
            _midType = serverInfos[1];
            _charSet = serverInfos[2];

            // For address "srv:7001" in process 4120 the pipe name is "srv_70014120". The pid
            // suffix makes the name differ between host processes, and StartCommProcess passes the
            // same address and pid to the helper.
            _pipeName = _address.Replace(':', '_') + Process.GetCurrentProcess().Id;
            
        }

        /// <summary>
        /// Stamps the service name into the request, frames it and returns the deserialized reply.
        /// When the reply is at most one byte, it returns an empty EIInfo instead. Both overloads
        /// use the same framing and differ only in how the body is encoded and decoded.
        /// </summary>
        public EIInfo CallService(string svcName, EIInfo inblk)
        {
            Logger.Debug(string.Format("Begin service call for {0} via pipe {1}.", svcName, _pipeName));
            // Connect below waits with no timeout, so a first call blocks until the pipe server
            // becomes available.
            if (_childProcess == null)
            {
                StartCommProcess();
            }
            EIInfo rev = new EIInfo();

            // Set before Serialize so that the service name is also carried inside the serialized
            // body.
            inblk.sys_info.svc_name = svcName;
            byte[] inData = inblk.Serialize();

            // The header is 10 zero-padded length digits plus the name padded to 30 characters.
            // For example, a 256-byte body for "svc_a" gives "0000000256svc_a" followed by 25
            // spaces, 40 characters in all. An int length never needs more than 10 digits.
            string hdr = string.Format("{0:D10}{1}", inData.Length, svcName.PadRight(30));
            byte[] data = new byte[40 + inData.Length];
            // Exactly 40 header bytes are copied. A name longer than 30 characters, or with
            // non-ASCII characters taking several UTF-8 bytes, is cut at byte 40.
            System.Array.Copy(System.Text.Encoding.UTF8.GetBytes(hdr), data, 40);
            System.Array.Copy(inData, 0, data, 40, inData.Length);

            // A new connection is opened for every call, and "." means the local machine.
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.None))
            {
                pipeClient.Connect();

                // ReadMode can only be set once the pipe is connected, so this must follow
                // Connect.
                pipeClient.ReadMode = PipeTransmissionMode.Message;

                pipeClient.Write(data, 0, data.Length);
                pipeClient.Flush();
                // Blocks until the server has read every written byte, so reading the reply starts
                // only after the request is consumed.
                pipeClient.WaitForPipeDrain();

                
                MemoryStream ms = new MemoryStream();
                // CopyTo keeps reading until the server closes its end. The reply has no length
                // header; its end is the end of the stream.
                pipeClient.CopyTo(ms);
                // ToArray returns only the bytes read, as in the string overload.
                byte[] revData = ms.ToArray();

                // Replies of zero or one byte count as no data, and rev stays the empty EIInfo
                // created above.
                if (revData.Length > 1)
                {
                    rev = EIInfo.Deserialize(revData);
                }
            }
            Logger.Debug(string.Format("End service call for {0} via pipe {1}.", svcName, _pipeName));
            return rev;
        }

        /// <summary>
        /// Same framing as the EIInfo overload, but the body is encoded and decoded with
        /// Encoding.Default while the header stays UTF-8. Returns the empty string when the reply
        /// is at most one byte.
        /// </summary>
        public string CallService(string svcName, string w)
        {
            Logger.Debug(string.Format("Begin service call for {0} via pipe {1}.", svcName, _pipeName));
            if (_childProcess == null)
            {
                StartCommProcess();
            }
            string revString = string.Empty;

            // The length in the header counts bytes in Encoding.Default, not characters of w.
            byte[] inData = Encoding.Default.GetBytes(w);

            string hdr = string.Format("{0:D10}{1}", inData.Length, svcName.PadRight(30));
            byte[] data = new byte[40 + inData.Length];
            System.Array.Copy(System.Text.Encoding.UTF8.GetBytes(hdr), data, 40);
            System.Array.Copy(inData, 0, data, 40, inData.Length);

            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.None))
            {
                pipeClient.Connect();

                pipeClient.ReadMode = PipeTransmissionMode.Message;

                pipeClient.Write(data, 0, data.Length);
                pipeClient.Flush();
                pipeClient.WaitForPipeDrain();


                MemoryStream ms = new MemoryStream();
                pipeClient.CopyTo(ms);
                byte[] revData = ms.ToArray();

                if (revData.Length > 1)
                {
                    revString = Encoding.Default.GetString(revData);
                }
            }
            Logger.Debug(string.Format("End service call for {0} via pipe {1}.", svcName, _pipeName));
            return revString;
        }

        /// <summary>
        /// Looks for the helper under EP relative to the current working directory and falls back
        /// to the working directory itself. The started path omits ".exe". The arguments are
        /// address, mid type, charset and this process's id, the same address and pid that make up
        /// _pipeName.
        /// </summary>
        private void StartCommProcess()
        {
            string execPath = File.Exists(".\\EP\\EICommunicator.exe") ? ".\\EP\\EICommunicator" : ".\\EICommunicator";
            ProcessStartInfo info = new ProcessStartInfo(execPath, string.Format("{0} {1} {2} {3}", _address, _midType, _charSet, Process.GetCurrentProcess().Id));
            _childProcess = Process.Start(info);
        }
    }

    /// <summary>
    /// Pairs an EIInfo with a table position. EIEIBlock resolves every access as
    /// _parent.DataSet.Tables[_ordinal], so each call sees the table that currently sits at that
    /// position.
    /// </summary>
    public class EIBlockProxy
    {
        public EIInfo _parent;
        public int _ordinal = 0;
        public EIBlockProxy(EIInfo parent, int ordinal)
        {
            _parent = parent;
            _ordinal = ordinal;
        }
    }

    /// <summary>
    /// Array-style view of one table of an EIInfo. row, col, the indexers and AtColIndex read the
    /// live table on every call. colname, colvalue, colIndex, colcname, coltype, collen and
    /// coldeclen build an array on first read and return that same array afterwards, so later data
    /// or schema changes do not show up in them.
    /// </summary>
    [Serializable]
    public class EIEIBlock
    {
        private string[] _colname;
        private string[,] _colvalue;
        private int[] _colIndex;
        /// <summary>
        /// These cache fields are public. Assigning one before its property is first read makes the
        /// property return the assigned array instead of one built from the table.
        /// </summary>
        public string[] _colcname;
        public string[] _coltype;
        public int[] _collen;
        public int[] _coldeclen;
        
        private EIBlockProxy _proxy;

        public int col
        {
            get
            {
                return _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count;
            }
        }

        public int row
        {
            get
            {
                return _proxy._parent.DataSet.Tables[_proxy._ordinal].Rows.Count;
            }
        }
        public string[] colname
        {
            get
            {
                if (_colname == null)
                {
                    _colname = new string[_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count];
                    for (int i = 0; i < _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count; i++)
                    {
                        _colname[i] = _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns[i].ColumnName;
                    }
                }
                return _colname;
            }
        }
        public string[,] colvalue
        {
            get
            {
                if (_colvalue == null)
                {
                    _colvalue = new string[_proxy._parent.DataSet.Tables[_proxy._ordinal].Rows.Count , _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count];
                    for (int i = 0; i < _proxy._parent.DataSet.Tables[_proxy._ordinal].Rows.Count; i++)
                    {
                        for (int j = 0; j < _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count; j++)
                        {
                            // A DBNull cell passes this check, and its ToString stores the empty
                            // string.
                            if (_proxy._parent.DataSet.Tables[_proxy._ordinal].Rows[i][j] != null)
                                _colvalue[i, j] = _proxy._parent.DataSet.Tables[_proxy._ordinal].Rows[i][j].ToString();
                        }
                    }
                }
                return _colvalue;
            }
        }

        public int[] colIndex
        {
            get
            {
                if (_colIndex == null)
                {
                    _colIndex = new int[_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count];
                    for (int i = 0; i < _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count; i++)
                    {
                        _colIndex[i] = i;
                    }
                }
                return _colIndex;
            }
        }

        public string[] colcname
        {
            get
            {
                if (_colcname == null)
                {
                    _colcname = new string[_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count];
                    for (int i = 0; i < _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count; i++)
                    {
                        _colcname[i] = _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns[i].Caption;
                    }
                }
                return _colcname;
            }
        }

        public string[] coltype
        {
            get
            {
                if (_coltype == null)
                {
                    _coltype = new string[_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count];
                    for (int i = 0; i < _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count; i++)
                    {
                        Type t = _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns[i].DataType;
                        // Maps string to "C", int to "I", long to "L" and double to "D". Columns
                        // of any other type leave a null entry. This differs from
                        // EIBlockColumnTypeProxy, which maps long and every other type to "D".
                        if (t == typeof(string))
                        {
                            _coltype[i] = "C";
                        }
                        else if (t == typeof(int))
                        {
                            _coltype[i] = "I";
                        }
                        else if (t == typeof(long))
                        {
                            _coltype[i] = "L";
                        }
                        else if (t == typeof(double))
                        {
                            _coltype[i] = "D";
                        }
                    }
                }
                return _coltype;
            }
        }

        public int[] collen
        {
            get
            {
                if (_collen == null)
                {
                    _collen = new int[_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count];
                    for (int i = 0; i < _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count; i++)
                    {
                        // Every column must carry PRECISION as a boxed int. A missing entry throws
                        // NullReferenceException on unboxing, and any other boxed type throws
                        // InvalidCastException; DECIMAL below follows the same rule.
                        _collen[i] = (int)_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns[i].ExtendedProperties["PRECISION"];
                    }
                }
                return _collen;
            }
        }

        public int[] coldeclen
        {
            get
            {
                if (_coldeclen == null)
                {
                    _coldeclen = new int[_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count];
                    for (int i = 0; i < _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Count; i++)
                    {
                        _coldeclen[i] = (int)_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns[i].ExtendedProperties["DECIMAL"];
                    }
                }
                return _coldeclen;
            }
        }

        public EIEIBlock(EIInfo parent, int ordinal)
        {
            _proxy = new EIBlockProxy(parent, ordinal);
        }

        /// <summary>
        /// Returns a 1-based position, or -1 when no column has that name; a column at ordinal 2
        /// gives 3.
        /// </summary>
        public int AtColIndex(string i_column_name, int i_begin, int i_end)
        {
            if (_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Contains(i_column_name))
            {
                return _proxy._parent.DataSet.Tables[_proxy._ordinal].Columns[i_column_name].Ordinal + 1;
            }

            return -1;
        }

        /// <summary>
        /// Row i and column j are 0-based and go straight to the DataRow. The getter returns "" for
        /// a DBNull cell.
        /// </summary>
        public string this[int i, int j]
        {
            get
            {
                return _proxy._parent.DataSet.Tables[_proxy._ordinal].Rows[i][j].ToString();
            }
            set
            {
                _proxy._parent.DataSet.Tables[_proxy._ordinal].Rows[i][j] = value;
            }
        }

        /// <summary>
        /// The getter returns null for an unknown column, and the setter ignores an unknown column
        /// without error.
        /// </summary>
        public string this[int i, string col_name]
        {
            get
            {
                if (_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Contains(col_name))
                {
                    return _proxy._parent.DataSet.Tables[_proxy._ordinal].Rows[i][col_name].ToString();
                }

                return null;
            }
            set
            {
                if (_proxy._parent.DataSet.Tables[_proxy._ordinal].Columns.Contains(col_name))
                {
                    _proxy._parent.DataSet.Tables[_proxy._ordinal].Rows[i][col_name] = value;
                }
            }
        }


        public int Col
        {
            get { return col; }
        }
        public int Row
        {
            get { return row; }
        }

        /// <summary>
        /// Builds a new array of the same element type and copies the leading elements up to the
        /// shorter length. The result is a new array, so callers must use the return value.
        /// </summary>
        private static Array Redim(Array origArray, int resize)
        {
            Type t = origArray.GetType().GetElementType();
            Array tmp = Array.CreateInstance(t, resize);
            Array.Copy(origArray, 0, tmp, 0, Math.Min(origArray.Length, resize));

            return tmp;
        }

        /// <summary>
        /// Copies in flat row-major order up to the smaller total count. Cells keep their flat
        /// position rather than their (row, column) position when the column count changes.
        /// </summary>
        private static Array Redim(Array origArray, int resize1, int resize2)
        {
            Type t = origArray.GetType().GetElementType();
            Array tmp = Array.CreateInstance(t, resize1, resize2);
            Array.Copy(origArray, 0, tmp, 0, Math.Min(origArray.Length, resize1 * resize2));

            return tmp;
        }
    }

    /// <summary>
    /// Backs EIBlock.colvalue with the same read and write rules as EIBlock's own [m, n] indexer.
    /// </summary>
    public class EIBlockValueProxy
    {
        private EIBlock _eiBlock;
        public EIBlockValueProxy(EIBlock eiBlock)
        {
            _eiBlock = eiBlock;
        }

        public string this[int m, int n]
        {
            get
            {
                // m and n are 0-based, so the counts passed are m + 1 and n + 1. Reading [2, 4]
                // asks for at least 3 rows and 5 columns before the cell is touched.
                EIInfo.ResizeRowAndCol(_eiBlock, m + 1, n + 1);
                object val = _eiBlock.Rows[m][n];
                if (val == null)
                    return " ";

                // Trailing whitespace is trimmed, so "AB  " gives "AB". A null, DBNull, empty or
                // all-blank value gives a single space, so this getter never returns "".
                string rev = val.ToString().TrimEnd();
                if (rev == string.Empty)
                    return " ";
                return rev;
            }
            set
            {
                EIInfo.ResizeRowAndCol(_eiBlock, m + 1, n + 1);
                _eiBlock.Rows[m][n] = value;
            }
        }

        /// <summary>
        /// Removes rows only; the columns and their extended properties stay.
        /// </summary>
        public void Initialize()
        {
            _eiBlock.Rows.Clear();
        }
        
    }

    /// <summary>
    /// GetEnumerator resets this same object and returns it. Two foreach loops running at once over
    /// one proxy therefore share a single position.
    /// </summary>
    public class EIBlockColumnNameProxy : System.Collections.IEnumerator, System.Collections.IEnumerable
    {
        private EIBlock _eiBlock;
        private int _pos;
        public EIBlockColumnNameProxy(EIBlock eiBlock)
        {
            _eiBlock = eiBlock;
            _pos = -1;
        }

        public string this[int n] 
        {
            get { return _eiBlock.Columns[n].ColumnName; }
            // Renames the column in place; DataTable rejects a name another column already uses.
            set { _eiBlock.Columns[n].ColumnName = value; }
        }

        /// <summary>
        /// Reading this before MoveNext has returned true uses index -1 and throws. After MoveNext
        /// returns false, _pos stays on the last column.
        /// </summary>
        public object Current
        {
            get
            {
                return _eiBlock.Columns[_pos].ColumnName;
            }
        }

        public bool MoveNext()
        {
            if (_pos + 1 < _eiBlock.Columns.Count)
            {
                _pos++;
                return true;
            }

            return false;
        }

        public void Reset()
        {
            _pos = -1;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }
    }

    public class EIBlockColumnCNameProxy
    {
        private EIBlock _eiBlock;
        public EIBlockColumnCNameProxy(EIBlock eiBlock)
        {
            _eiBlock = eiBlock;
        }

        public string this[int n] 
        {
            get { return _eiBlock.Columns[n].Caption; }
            set { _eiBlock.Columns[n].Caption = value; }
        }
    }

    /// <summary>
    /// Returns PRECISION when it is present and positive, otherwise the column's MaxLength. For
    /// example, PRECISION 12 gives 12, while PRECISION 0 or no PRECISION gives MaxLength, which
    /// DataColumn leaves at -1 when no limit was set.
    /// </summary>
    public class EIBlockColumnLengthProxy
    {
        private EIBlock _eiBlock;
        public EIBlockColumnLengthProxy(EIBlock eiBlock)
        {
            _eiBlock = eiBlock;
        }

        public int this[int n]
        {
            get 
            {
                if (!_eiBlock.Columns[n].ExtendedProperties.ContainsKey("PRECISION"))
                    return _eiBlock.Columns[n].MaxLength;

                int len = (int)_eiBlock.Columns[n].ExtendedProperties["PRECISION"];
                if (len > 0) 
                { 
                    return len; 
                }
                else 
                { 
                    return _eiBlock.Columns[n].MaxLength; 
                }
            }
        }
    }

    /// <summary>
    /// Returns DECIMAL only when PRECISION is present and positive, otherwise 0. Whenever PRECISION
    /// exists, DECIMAL must exist as a boxed int too, because it is unboxed even when the result
    /// ends up 0.
    /// </summary>
    public class EIBlockColumnDecimalProxy
    {
        private EIBlock _eiBlock;
        public EIBlockColumnDecimalProxy(EIBlock eiBlock)
        {
            _eiBlock = eiBlock;
        }

        public int this[int n]
        {
            get
            {
                if (!_eiBlock.Columns[n].ExtendedProperties.ContainsKey("PRECISION"))
                    return 0;

                int len = (int)_eiBlock.Columns[n].ExtendedProperties["PRECISION"];
                int dec = (int)_eiBlock.Columns[n].ExtendedProperties["DECIMAL"];
                if (len > 0)
                {
                    return dec;
                }
                else
                {
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Every type other than int and string falls through to "D", so long and DateTime columns both
    /// report "D".
    /// </summary>
    public class EIBlockColumnTypeProxy
    {
        private EIBlock _eiBlock;
        public EIBlockColumnTypeProxy(EIBlock eiBlock)
        {
            _eiBlock = eiBlock;
        }

        public string this[int n]
        {
            get
            {
                if (_eiBlock.Columns[n].DataType == typeof(int))
                {
                    return "I";
                }
                else if (_eiBlock.Columns[n].DataType == typeof(double))
                {
                    return "D";
                }
                else if (_eiBlock.Columns[n].DataType == typeof(string))
                {
                    return "C";
                }
                else
                    return "D";
            }
        }
    }

    public class EIBlockBlockNameProxy
    {
        private EIInfo _eIInfo;
        public EIBlockBlockNameProxy(EIInfo eIInfo)
        {
            _eIInfo = eIInfo;
        }

        public string this[int n]
        {
            get { return _eIInfo.Tables[n].TableName; }
        }
    }

    /// <summary>
    /// Indexes the EIInfo's tables as EIBlock. A table of another DataTable type throws
    /// InvalidCastException.
    /// </summary>
    public class EIBlockCollection
    {
        private EIInfo _eIInfo;
        public EIBlockCollection(EIInfo eIInfo)
        {
            _eIInfo = eIInfo;
        }

        public EIBlock this[int n]
        {
            get { return (EIBlock)_eIInfo.Tables[n]; }
        }

        public EIBlock this[uint n]
        {
            // The uint is cast to int unchecked, so values above int.MaxValue become negative and
            // the lookup throws.
            get { return (EIBlock)_eIInfo.Tables[(int)n]; }
        }

        public Int32 Length
        {
            get { return _eIInfo.Tables.Count; }
        }
    }


    /// <summary>
    /// A DataTable whose proxy fields are created in the constructor and hold this table. They read
    /// and write the live rows and columns, so they never go stale.
    /// </summary>
    public class EIBlock : System.Data.DataTable
    {
        public EIBlockValueProxy colvalue;
        public EIBlockColumnNameProxy colname;
        public EIBlockColumnCNameProxy colcname;
        public EIBlockColumnLengthProxy collen;
        public EIBlockColumnDecimalProxy coldeclen;
        public EIBlockColumnTypeProxy coltype;

        public EIBlock()
        {
            colvalue = new EIBlockValueProxy(this);
            colname = new EIBlockColumnNameProxy(this);
            colcname = new EIBlockColumnCNameProxy(this);
            collen = new EIBlockColumnLengthProxy(this);
            coldeclen = new EIBlockColumnDecimalProxy(this);
            coltype = new EIBlockColumnTypeProxy(this);

        }

        public int GetColPosByColName(string i_col_name)
        {
            // IndexOf returns -1 for an unknown name, so the first column gives 1 and a missing
            // one gives -1.
            int index = this.Columns.IndexOf(i_col_name);

            if (index >= 0)
                return index + 1;

            return -1;
        }

        public string this[int m, int n]
        {
            get 
            {
                EIInfo.ResizeRowAndCol(this, m+1, n+1);
                object val = Rows[m][n];
                if (val == null) 
                    return " ";

                string rev = val.ToString().TrimEnd();
                if (rev == string.Empty) 
                    return " "; 
                return rev;
            }
            set 
            {
                EIInfo.ResizeRowAndCol(this, m + 1, n + 1);
                Rows[m][n] = value;
            }
        }

        public string this[int m, string name]
        {
            get
            {
                // -1 is passed as the column count because the column is found by name. An unknown
                // name makes the DataRow indexer throw ArgumentException.
                EIInfo.ResizeRowAndCol(this, m + 1, -1);
                object val = Rows[m][name];
                if (val == null)
                    return " ";

                string rev = val.ToString().TrimEnd();
                if (rev == string.Empty)
                    return " ";
                return rev;
            }
            set
            {
                EIInfo.ResizeRowAndCol(this, m + 1, -1);
                Rows[m][name] = value;
            }
        }
        /// <summary>
        /// Lowercase aliases that forward to Col and Row, setters included.
        /// </summary>
        public int col 
        {
            get { return Col; }
            set { Col = value; }
        }
        public int row 
        {
            get { return Row; }
            set { Row = value; }
        }

        /// <summary>
        /// The setter only grows the table. Setting 4 on a 2-column table adds two columns with the
        /// default names DataColumnCollection.Add gives them, while a smaller value changes
        /// nothing.
        /// </summary>
        public int Col
        {
            get { return this.Columns.Count; }
            set
            {
                while (this.Columns.Count < value)
                {
                    this.Columns.Add();
                }
            }
        }

        /// <summary>
        /// The setter only grows the table; each added row comes from NewRow, so it has the table's
        /// schema and default or DBNull values.
        /// </summary>
        public int Row
        {
            get { return this.Rows.Count; }
            set
            {
                while (this.Rows.Count < value)
                {
                    this.Rows.Add(this.NewRow());
                }
            }
        }
    }
}
