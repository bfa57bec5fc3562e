/*
 * Holds data as a DataSet whose tables are numbered "blocks", with header fields kept in the
 * DataSet's ExtendedProperties and a fixed-size eiinfo_ed record beside them. The constructor
 * creates one empty block and fills the header from EI_Args statics. When those statics are still
 * empty, it looks up the host name, IPv4 address and adapter MAC and caches them back into
 * EI_Args. The indexers and blk_now are zero-based, while the Get/Set methods and BlockNow take
 * 1-based numbers, and several of those methods change the current block as a side effect.
 * Serialize and Deserialize write and read a binary image (version header, culture, EICore body,
 * then ed_info), which also drives Equals and GetHashCode. Other helpers export blocks to XML,
 * import them from XML text, clone blocks, and copy blocks into a typed DataSet while converting
 * DateTime and bool columns from text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;



namespace EI
{
    /// <summary>
    /// Each block is a DataTable in Tables, and blk_now picks the current block for the accessors
    /// that take no block number. Header values live only in ExtendedProperties; sys_info reads and
    /// writes them there, so the two cannot disagree.
    /// </summary>
    [Serializable]
    public class EIInfo : DataSet
    {
        #region 属性
        public static string version_front = "1"; //前置框架版本
        /// <summary>
        /// These are the first two bytes of every image Serialize produces. Deserialize reads them
        /// into locals that play no further part, so changing them does not by itself change how
        /// images are read.
        /// </summary>
        private byte BM2F_MAJOR_VER = 6;
        private byte BM2F_MINOR_VER = 1;
        /// <summary>
        /// BLOCK 最大值
        /// </summary>
        public static Int32 MAX_BLOCK = 64;
        /// <summary>
        /// “系统信息”数据结构
        /// </summary>
        public eiinfo_sys sys_info;
        /// <summary>
        /// “执行描述”数据结构
        /// </summary>
        public eiinfo_ed ed_info;
        /// <summary>
        /// 业务信息数据结构
        /// </summary>
        public EIBlockCollection blk_info;
        /// <summary>
        /// 业务名称代理，用于断点续传操作业务映像
        /// </summary>
        public EIBlockBlockNameProxy blk_name;
        /// <summary>
        /// 当前业务块的序号-1
        /// </summary>
        public int blk_now = 0;

        public static bool ei_offline = false;

        public static bool ei_allconn = false;

        /// <summary>
        /// Folds the serialized image into an int by shifting left one bit and adding each byte:
        /// bytes 1, 2, 3 give 1, then 4, then 11. A byte 32 or more places before the end is
        /// shifted out entirely. Because the ed_info image is at least 528 bytes, only ed_info
        /// bytes affect the result. The value stays consistent with Equals because both use
        /// Serialize, and each call builds a full image.
        /// </summary>
        public override int GetHashCode()
        {
            int j = 0;
            foreach(byte b in this.Serialize())
            {
                j <<= 1;
                j += b;
            }
            return j;
        }
        /// <summary>
        /// Two objects are equal when their Serialize images match byte for byte. Each image embeds
        /// the culture configured at call time. A non-EIInfo argument, including null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is EIInfo)) return false;

            EIInfo eiobj = (EIInfo)obj;
            return this.Serialize().SequenceEqual(eiobj.Serialize());
        }
        /// <summary>
        /// This property and DataSet both return this same instance rather than a copy, so changes
        /// made through them appear in this object.
        /// </summary>
        public DataSet DS
        {
            get { return this; }
        }
        public DataSet DataSet
        {
            get { return this; }
        }

        /// <summary>
        /// 对本对象的所有信息进行序列化,返回一个byte数组
        /// </summary>
        /// <returns></returns>
        public byte[] Serialize()
        {
            // The capacity is only the stream's starting size; ToArray at the end returns just the
            // bytes actually written.
            System.IO.MemoryStream ms = new System.IO.MemoryStream(1024 * 1024);
            // Encoding.Default is the machine's default encoding: the ANSI code page on .NET
            // Framework and UTF-8 on .NET Core. Deserialize uses the same setting, so strings in
            // an image read on a machine with a different default can decode differently.
            Encoding encoding = System.Text.Encoding.Default;
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms,encoding);
            // Header layout is major version, minor version, data type 1, then separator 0x20 as
            // the fourth byte, written straight to the stream. Deserialize consumes these four
            // bytes in the same order.
            bw.Write(BM2F_MAJOR_VER);
            bw.Write(BM2F_MINOR_VER);
            Byte datatype = 1;
            bw.Write(datatype);
            Byte sep = 0x20;
            ms.WriteByte(sep);

            // The culture name is written as a one-byte length followed by its bytes, so its
            // encoded form must stay under 256 bytes. The cast keeps only the low 8 bits of a
            // longer count (300 becomes 44), and every later read would then start at the wrong
            // place.
            string culture = EC.UserConfig.Instance.CurrentCulture.IcuCulture;
            bw.Write((Byte)encoding.GetByteCount(culture));
            bw.Write(encoding.GetBytes(culture));

            // The EICore body must be followed directly by ed_info, because Deserialize reads them
            // back in exactly this order with nothing marking where one ends.
            EICore.InternelSerialize(this, bw, encoding);
            ed_info.Serialize(bw, encoding);
            
            return ms.ToArray();
        }
        /// <summary>
        /// 对传入的byte数组进行还原,返回EIInfo对象
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static EIInfo Deserialize(byte[] buffer)
        {
            // Reads the layout that Serialize writes. The version, type, separator and culture are
            // read only to position the reader at the body; none of them is checked or applied to
            // the result.
            System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer);
            Encoding encoding = System.Text.Encoding.Default;
            System.IO.BinaryReader br = new System.IO.BinaryReader(ms,encoding);

            int major_ver = br.ReadByte();
            int minor_ver = br.ReadByte();
            Byte datatype = br.ReadByte();
            Byte sep = br.ReadByte();
            Byte culturelen = br.ReadByte();
            string culture = encoding.GetString(br.ReadBytes(culturelen));
            // The constructor adds a default block and the header properties, and may also look up
            // host, IP and MAC. Both collections are therefore cleared so that EICore refills them
            // from the stream alone. sys_info, blk_info and blk_name still refer to ei.
            EIInfo ei = new EIInfo();
            ei.ExtendedProperties.Clear();
            ei.Tables.Clear();
            EICore.InternalDeserialize(ei, br, encoding);
            // ed_info is read last, matching Serialize, and its arrays are filled in place.
            ei.ed_info.Deserialize(br, encoding);

            return ei;
        }
        #endregion
        #region 构造方法
        public EIInfo()
        {
            //设置EIINFO不包含约束
            this.EnforceConstraints = false;
            // String comparisons inside the tables ignore case. Because constraints are not
            // enforced, values that break a unique or non-null column are still accepted.
            this.CaseSensitive = false;
            // sys_info holds no values of its own; every property it exposes reads and writes the
            // ExtendedProperties entries added below, each of which must be added only once
            // because adding an existing key throws.
            sys_info = new eiinfo_sys(this);
            ed_info = new eiinfo_ed();
            // 为兼容旧TUXEDO通讯，默认加一个BLOCK
            Tables.Add(new EIBlock());
            // Both helpers receive this object and are built after the default block is already in
            // Tables.
            blk_info = new EIBlockCollection(this);
            blk_name = new EIBlockBlockNameProxy(this);

            // 设定EIInfo当前block
            blk_now = 0;

            //SYS_INFO默认值
            this.ExtendedProperties.Add("FLAG", "0");
            // FLAG and SQLCODE are stored as text because eiinfo_sys converts them with
            // Convert.ToInt32. Text fields start as a single space, the same placeholder this
            // class returns for empty cells.
            this.ExtendedProperties.Add("SQLCODE", "0");
            this.ExtendedProperties.Add("SVC_NAME", " ");
            this.ExtendedProperties.Add("MSG", " ");
            this.ExtendedProperties.Add("SQLMES", " ");
            this.ExtendedProperties.Add("SYSMSG", " ");
            // Values are taken from the EI_Args statics as they stand at construction; later
            // changes to EI_Args do not reach existing objects.
            this.ExtendedProperties.Add("USERID", EI_Args.userid);
            this.ExtendedProperties.Add("USERNAME", EI_Args.username);
            this.ExtendedProperties.Add("FORMNAME", EI_Args.formname);
            // eiinfo_sys.layer turns this value back into LayerType with Convert.ToInt32, so it
            // must be a number or numeric text.
            this.ExtendedProperties.Add("LAYER", EC.ProjectConfig.Instance.CurrentProject.LAYER);
            // 获取本机IP地址、MAC地址
            if (EI_Args.fore_machine == string.Empty)
            {
                // The host name is cached in EI_Args, so only objects built while the field is
                // exactly string.Empty do the lookup. A null field fails this comparison and stays
                // null.
                EI_Args.fore_machine = Dns.GetHostName();
            }
            if (EI_Args.fore_ip == string.Empty)
            {
                // fore_ip is set to "?" before the lookup. If resolution throws or finds no IPv4
                // address, the header therefore carries "?", and because the field is no longer
                // empty, later objects do not retry. The first IPv4 address in the host entry is
                // used and IPv6 addresses are passed over.
                try
                {
                    EI_Args.fore_ip = "?";
                    IPHostEntry IPHost = Dns.GetHostEntry(Dns.GetHostName());
                    foreach (IPAddress item in IPHost.AddressList)
                    {
                        if (item.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            EI_Args.fore_ip = item.ToString();
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {

                    // The failure is logged as a warning and construction continues with whatever
                    // fore_ip holds.
                    Logger.Warn(ex.ToString());
                }
            }
            if (EI_Args.fore_mac == string.Empty)
            {
                // Runs only while fore_mac is exactly string.Empty; the host and domain names are
                // fetched only for the log line below.
                IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

                Logger.Info(String.Format("Interface information for {0}.{1} ",
                        computerProperties.HostName, computerProperties.DomainName));
                if (nics == null || nics.Length < 1)
                {
                    Logger.Error(" No network interfaces found.");
                    // The headers below are still added, with an empty FORE_MAC.
                    nics = new NetworkInterface[0];
                }

                Logger.Info(String.Format("Number of interfaces: {0}", nics.Length));
                // Takes the physical address of the first adapter whose status is Up, formatted by
                // PhysicalAddress.ToString as hex digits without separators. If no adapter is Up
                // the field stays empty, and this scan repeats for the next object built.
                foreach (NetworkInterface adapter in nics)
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties properties = adapter.GetIPProperties();
                        PhysicalAddress address = adapter.GetPhysicalAddress();
                        EI_Args.fore_mac = address.ToString();
                        if (EI_Args.fore_mac != null)
                        {
                            break;
                        }
                    }
                }
            }

            // The discovered network values are copied into the header here; FORE_MAC can be empty
            // and FORE_IP can be "?".
            this.ExtendedProperties.Add("FORE_IP", EI_Args.fore_ip);
            this.ExtendedProperties.Add("FORE_MAC", EI_Args.fore_mac);
            this.ExtendedProperties.Add("FORE_MACHINE", EI_Args.fore_machine);
            // DATETIME starts as an empty string rather than the single space the other text
            // fields use.
            this.ExtendedProperties.Add("DATETIME", "");
            // The company keys exist only when EI_Args has values. Otherwise
            // eiinfo_sys.company_name and company_code read null from the property table, and
            // assigning them adds the key.
            if (EI_Args.company_name != null)
                this.ExtendedProperties.Add("COMPANY_NAME", EI_Args.company_name);
            if (EI_Args.company_code != null)
                this.ExtendedProperties.Add("COMPANY_CODE", EI_Args.company_code);
            // CULTURE is always "zh_Hans" here, independent of the culture that Serialize writes
            // into the image header.
            this.ExtendedProperties.Add("CULTURE", "zh_Hans");
        }
        #endregion
        #region 索引

        /// <summary>
        /// 获取指定业务块的引用，如果不存在，返回一个无效对象
        /// </summary>
        /// <param name="i_blk"></param>
        /// <returns></returns>
        public EIBlock this[int i_blk]
        {
            // Indexes are zero-based. An index at or beyond the block count returns a new EIBlock
            // that is not in Tables, so values written to it are lost. A negative index passes the
            // test and is then rejected by the collection itself.
            get
            {
                if (Tables.Count > i_blk)
                    return (EIBlock)Tables[i_blk];
                else
                    return new EIBlock();
            }
        }
        /// <summary>
        /// 获取指定业务块名称的引用，如果不存在，会抛出异常
        /// </summary>
        /// <param name="i_blk_name"></param>
        /// <returns></returns>
        public EIBlock this[string i_blk_name]
        {
            // DataTableCollection returns null for an unknown name, so this yields null rather
            // than throwing. The cast fails for a table that is not an EIBlock.
            get
            {
                return (EIBlock)Tables[i_blk_name];
            }
        }
        /// <summary>
        /// 获取当前业务块,指定行列的值，如果不存在，会自动创建，不会抛出异常
        /// </summary>
        /// <param name="i">行号，从0开始</param>
        /// <param name="j">列号，从0开始</param>
        /// <returns></returns>
        public string this[int i, int j]
        {
            // Reads zero-based row i and column j of the current block. The getter grows the table
            // first, so reading cell (4, 2) of an empty block leaves it with 5 rows and 3 string
            // columns. Trailing spaces are trimmed, and an empty or DBNull cell reads as a single
            // space: "AB  " gives "AB", and "  " gives " ".
            get
            {
                EIInfo.ResizeRowAndCol(Tables[blk_now], i + 1, j + 1);
                object objret = Tables[blk_now].Rows[i][j];
                if (objret == null)
                    return " ";
                string strret = objret.ToString().TrimEnd();
                return strret == string.Empty ? " " : strret;
            }
            set
            {
                // The setter grows the table the same way as the getter and then stores the value
                // as given.
                EIInfo.ResizeRowAndCol(Tables[blk_now], i + 1, j + 1);
                Tables[blk_now].Rows[i][j] = value;
            }
        }
        /// <summary>
        /// 操作当前业务块，指定行号列名的值，如果不存在，会自动创建，不会抛出异常
        /// </summary>
        /// <param name="i">行号，从0开始</param>
        /// <param name="col_name">列名</param>
        /// <returns></returns>
        public string this[int i, string col_name]
        {
            get
            {
                // Passing -1 as the column size grows only the rows. The column must already exist
                // by name, otherwise the DataRow indexer throws an ArgumentException.
                EIInfo.ResizeRowAndCol(Tables[blk_now], i + 1, -1);
                object objret = Tables[blk_now].Rows[i][col_name];
                if (objret == null)
                    return " ";
                string strret = objret.ToString().TrimEnd();
                return strret == string.Empty ? " " : strret;
            }
            set
            {
                // Same growth as the getter: rows up to i are created, columns are not.
                EIInfo.ResizeRowAndCol(Tables[blk_now], i + 1, -1);
                Tables[blk_now].Rows[i][col_name] = value;
            }
        }
        #endregion
        #region 块操作
        /// <summary>
        /// 获得当前块名称
        /// </summary>
        public string BlockNameNow
        {
            get { return Tables[blk_now].TableName; }
            // An unknown name makes IndexOf return -1, so blk_now becomes -1 and every
            // current-block accessor fails until a valid block is chosen.
            set { blk_now = Tables.IndexOf(value); }
        }
        /// <summary>
        /// 添加新的block并设为当前block,返回当前blk的数量
        /// </summary>
        /// <returns>当前block的数量</returns>
        public int AddNewBlock()
        {
                // Example: on a fresh object with its one default block, the first call adds a
                // second block, sets blk_now to 1 (BlockNow 2) and returns 2.
                this.Tables.Add(new EIBlock());
                // Makes the new last block current and returns the total block count.
                blk_now = Tables.Count - 1;
                return blk_count;
        }
        #endregion
        #region 辅助方法
        /// <summary>
        /// row and col are target sizes, not indexes: col 3 ensures at least three columns and row
        /// 5 at least five rows. A zero or negative size skips that axis, and the table is never
        /// shrunk.
        /// </summary>
        internal static void ResizeRowAndCol(DataTable table, int row, int col)
        {
            if (col > 0)
            {
                while (table.Columns.Count < col)
                {
                    // Columns added here get the collection's default names (Column1, Column2,
                    // ...) and the string type; SetColName can rename them afterwards.
                    DataColumn dc = table.Columns.Add();
                    dc.DataType = typeof(string);
                }
            }
            if (row > 0)
            {
                while (table.Rows.Count < row)
                {
                    // New rows hold DBNull in every column, which GetColVal and the indexers read
                    // back as a single space.
                    table.Rows.Add(table.NewRow());
                }
            }
        }
        #endregion
        #region 集成的API

        /// <summary>
        /// 设置某块的列的名称
        /// </summary>
        /// <param name="blk">块号</param>
        /// <param name="col">列号</param>
        /// <param name="colname">字段名称</param>
        /// <returns>成功为true，失败false</returns>
        public bool SetColName(int blk, int col, object colname)
        {
            // blk and col are 1-based. The table is widened to col columns first, so naming column
            // 5 of a 2-column block creates columns 3 to 5. A name already used by another column
            // in the block makes the ColumnName setter throw.
            EIInfo.ResizeRowAndCol(Tables[blk - 1], -1, col);
            Tables[blk - 1].Columns[col - 1].ColumnName = colname.ToString();
            return true;
        }
        /// <summary>
        /// 设置当前块的列的名称
        /// </summary>
        /// <param name="col"></param>
        /// <param name="colname"></param>
        /// <returns></returns>
        public bool SetColName(int col, object colname)
        {
            // blk_now is zero-based, hence the +1 to match the 1-based overload.
            return SetColName(blk_now + 1, col, colname);
        }
        /// <summary>
        /// 设置指定块的列的名称
        /// </summary>
        /// <param name="blk_name">块名称</param>
        /// <param name="col">列号</param>
        /// <param name="colname">字段名称</param>
        /// <returns></returns>
        public bool SetColName(string blk_name, int col, object colname)
        {
            EIInfo.ResizeRowAndCol(Tables[blk_name], -1, col);
            Tables[blk_name].Columns[col - 1].ColumnName = colname.ToString();
            return true;
        }
        /// <summary>
        /// 在指定块后面添加指定的列名称
        /// </summary>
        /// <param name="blk">块号</param>
        /// <param name="colname">字段名</param>
        /// <returns>添加后当前块的COL数量</returns>
        public int AddColName(int blk, string colname)
        {
            // The new column's ordinal plus one equals the new column count: a block with 3
            // columns returns 4. A duplicate name throws from Columns.Add.
            return Tables[blk - 1].Columns.Add(colname, typeof(string)).Ordinal + 1;
        }
        /// <summary>
        /// 在当前块后面添加指定的列名称
        /// </summary>
        /// <param name="colname">字段名</param>
        /// <returns>添加后当前块的COL数量</returns>
        public int AddColName(string colname)
        {
            return AddColName(blk_now + 1, colname);
        }
        /// <summary>
        /// 在指定块后面添加指定的列名称
        /// </summary>
        /// <param name="blk_name">块名称</param>
        /// <param name="colname">字段名</param>
        /// <returns>添加后当前块的COL数量</returns>
        public int AddColName(string blk_name, string colname)
        {
            // An unknown block name yields a null table, so the call throws before adding
            // anything.
            return Tables[blk_name].Columns.Add(colname, typeof(string)).Ordinal + 1;
        }
        /// <summary>
        /// 获取EIInfo结构中的SYS_INFO,返回引用
        /// </summary>
        /// <returns></returns>
        public eiinfo_sys GetSys()
        {
            // Returns the live wrapper, so assignments through it change this object's header
            // properties.
            return this.sys_info;
        }
        /// <summary>
        /// 设置EIInfo结构中的SYS_INFO
        /// </summary>
        /// <param name="m_s"></param>
        /// <returns></returns>
        public int SetSys(eiinfo_sys m_s)
        {
            // Copies twelve header values one by one, each read going to m_s's owner and each
            // write to this object's properties. sysmsg, fore_mac, company_name, company_code and
            // culture are not copied. A detached m_s supplies its defaults: a space, 0 or
            // LAYER_DEFAULT.
            this.sys_info.svc_name = m_s.svc_name;
            this.sys_info.flag = m_s.flag;
            this.sys_info.msg = m_s.msg;
            this.sys_info.sqlcode = m_s.sqlcode;
            this.sys_info.sqlmes = m_s.sqlmes;
            this.sys_info.userid = m_s.userid;
            this.sys_info.username = m_s.username;
            this.sys_info.formname = m_s.formname;
            this.sys_info.fore_ip = m_s.fore_ip;
            this.sys_info.fore_machine = m_s.fore_machine;
            this.sys_info.datetime = m_s.datetime;
            this.sys_info.layer = m_s.layer;
            return 0;
        }
        /// <summary>
        /// 返回一个新的ED_INFO
        /// </summary>
        /// <returns></returns>
        public eiinfo_ed GetED()
        {
            // Returns a fresh record filled with spaces, not this object's ed_info.
            eiinfo_ed m_e = new eiinfo_ed();
            return m_e;
        }
        /// <summary>
        /// Copies element by element into the existing ed_info arrays: MAX_BLOCK - 1 function and
        /// block names (63 pairs while MAX_BLOCK is 64), then three key name/value pairs. s's
        /// arrays must be at least that long.
        /// </summary>
        public void SetED(eiinfo_ed s)
        {
            int i = 0;
            for (; i < MAX_BLOCK - 1; i++)
            {
                this.ed_info.func_name[i] = s.func_name[i];
                this.ed_info.fblk_name[i] = s.fblk_name[i];
            }
            for (i = 0; i < 3; i++)
            {
                this.ed_info.pk_name[i] = s.pk_name[i];
                this.ed_info.pk_val[i] = s.pk_val[i];
            }
        }
        /// <summary>
        /// 获取或设置Info中块的数量，设置时小于实际块的数量，则会将多余的block移除
        /// </summary>
        public int BlockCount
        {
            get { return Tables.Count; }
            set
            {
                // Growing appends empty EIBlocks and shrinking removes blocks from the end.
                // blk_now is left as is, so after shrinking below BlockNow, reset BlockNow before
                // using the current-block members.
                while (Tables.Count < value)
                {
                    Tables.Add(new EIBlock());
                }
                while (Tables.Count > value)
                {
                    Tables.RemoveAt(Tables.Count - 1);
                }
            }
        }
        /// <summary>
        /// 获取Info中块的数量
        /// </summary>
        public int blk_count
        {
            // Alias for BlockCount with the same grow and shrink behaviour.
            get { return BlockCount; }
            set { BlockCount = value; }
        }
        /// <summary>
        /// 获取当前块的序号，从1开始
        /// </summary>
        public int BlockNow
        {
            // 1-based view of blk_now with no range check: setting 0 makes blk_now -1.
            get { return blk_now + 1; }
            set { blk_now = value - 1; }
        }
        /// <summary>
        /// 设置指定块的名称
        /// </summary>
        /// <param name="blk">块序号，从1开始</param>
        /// <param name="blk_name">块名称</param>
        /// <returns></returns>
        public int SetBlkName(int blk, string blk_name)
        {
            // blk is 1-based. A name another table already has makes the TableName setter throw;
            // otherwise the result is always 0.
            Tables[blk - 1].TableName = blk_name;
            return 0;
        }
        /// <summary>
        /// 获取指定块的名称
        /// </summary>
        /// <param name="blk"></param>
        /// <returns></returns>
        public String GetBlkName(int blk)
        {
            return Tables[blk - 1].TableName;
        }
        /// <summary>
        /// 根据指定块名称获取块序号，如果存在返回块序号，如果不存在返回-1
        /// </summary>
        /// <param name="blkname"></param>
        /// <returns></returns>
        public int GetBlkPosByName(String blkname)
        {
            // Example: with blocks named A and B, "B" gives 2 and "C" gives -1.
            if (Tables.Contains(blkname))
                return Tables.IndexOf(blkname) + 1;
            return -1;
        }
        /// <summary>
        /// 设置对应列属性为唯一或非唯一
        /// </summary>
        /// <param name="i_blk"></param>
        /// <param name="colName"></param>
        /// <param name="bstatus"></param>
        public void setColNameUnique(int i_blk, string colName, bool bstatus)
        {
            // Unlike the neighbouring methods, i_blk here is a zero-based table index.
            Tables[i_blk].Columns[colName].Unique = bstatus;
        }
        /// <summary>
        /// 获取Info指定块中列的名称，从1开始
        /// </summary>
        /// <param name="i_blk">块序号</param>
        /// <param name="i_col">列序号，从1开始</param>
        /// <returns></returns>
        public String GetColName(int i_blk, int i_col)
        {
            // Both numbers are 1-based: (1, 1) is the first column of the first block.
            return Tables[i_blk - 1].Columns[i_col - 1].ColumnName;
        }
        /// <summary>
        /// 获取Info指定块中列的名称
        /// </summary>
        /// <param name="blkname">块名称</param>
        /// <param name="i_col">列序号，从1开始</param>
        /// <returns></returns>
        public String GetColName(string blkname, int i_col)
        {
            return Tables[blkname].Columns[i_col - 1].ColumnName;
        }
        /// <summary>
        /// 获取Info指定块中列的名称
        /// </summary>
        /// <param name="i_col">列序号，从1开始</param>
        /// <returns></returns>
        public String GetColName(int i_col)
        {
            // Uses the current block; i_col is 1-based.
            return Tables[blk_now].Columns[i_col - 1].ColumnName;
        }
        /// <summary>
        /// 获取Info指定块中,行的数量
        /// </summary>
        /// <param name="blk">指定块序号，从1开始</param>
        /// <returns></returns>
        public int GetRow(int blk)
        {
            // Returns the row count of the 1-based block, or -1 when blk is zero or negative; a
            // number beyond the block count throws.
            if (blk > 0)
            {
                return Tables[blk - 1].Rows.Count;
            }
            return -1;
        }
        /// <summary>
        /// 设置指定块内，行和字段名称所对应的值，块号、行号、列名称必须存在
        /// </summary>
        /// <param name="blk">块序号</param>
        /// <param name="row">行序号</param>
        /// <param name="colname">列名称</param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool SetColVal(int blk, int row, string colname, object val)
        {
            // An unknown column name gives IndexOf -1, which becomes column 0, so the inner call
            // returns false without writing.
            int biter = blk - 1;
            int col = Tables[biter].Columns.IndexOf(colname);
            return this.SetColVal(biter + 1, row, col + 1, val);
        }
        /// <summary>
        /// 设置指定块内，行和字段名称所对应的值，块号、行号列序号必须存在
        /// </summary>
        /// <param name="blk">块序号</param>
        /// <param name="row">行序号，如果行序号不存在，指定行之前的行将自动创建</param>
        /// <param name="col">列序号，如果列序号不存在，指定列之前的列将自动创建，并且列的类型默认是string类型</param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool SetColVal(int blk, int row, int col, object val)
        {
            // A row or column below 1 is rejected. Otherwise the block grows to row rows and col
            // columns, the value is stored as text, and the written block becomes current.
            // Example: SetColVal(2, 5, 3, x) on a block with 2 rows adds 3 rows and leaves
            // BlockNow at 2.
            if (row < 1 || col < 1)
                return false;
            ResizeRowAndCol(this.Tables[blk - 1], row, col);
 
            this.Tables[blk - 1].Rows[row - 1][col - 1] = val.ToString();
            BlockNow = blk;
            return true;
        }
        public bool SetColVal(String blk_name, int row, string colname, object val)
        {
            // The block is found by name; an unknown name gives index -1, and the column lookup
            // then throws.
            int iblk = Tables.IndexOf(blk_name);
            int col = Tables[iblk].Columns.IndexOf(colname);
            return this.SetColVal(iblk + 1, row, col + 1, val);
        }
        /// <summary>
        /// Note the argument order: block name, column, then row, unlike the numbered overload's
        /// block, row, column. The overload above that takes a string third argument finds the
        /// column by name instead.
        /// </summary>
        public bool SetColVal(String blk_name, int col, int row, object val)
        {
            // An unknown block name gives -1 here, so the write fails when it reaches Tables[-1].
            int iblk = Tables.IndexOf(blk_name);
            int icol = col - 1;
            return this.SetColVal(iblk + 1, row, icol + 1, val);
        }
        public bool SetColVal(int row, int col, object val)
        {
            // Writes to the current block, which stays current; row and col are 1-based.
            return this.SetColVal(blk_now + 1, row, col, val);
        }
        public bool SetColVal(int row, string col_name, object val)
        {
            // Writes to the current block by column name; an unknown name returns false.
            return this.SetColVal(blk_now + 1, row, col_name, val);
        }
        public string GetColVal(int row, string colname)
        {
            return this.GetColVal(blk_now + 1, row, colname);
        }
        public string GetColVal(int row, int col)
        {
            return this.GetColVal(blk_now + 1, row, col);
        }
        public string GetColVal(int blk, int row, string colname)
        {
            // An unknown column name becomes column 0, for which the inner overload returns null.
            int iblk = blk - 1;
            int col = Tables[iblk].Columns.IndexOf(colname);
            
            return GetColVal(iblk + 1, row, col + 1);
        }
        /// <summary>
        /// 获取指定业务块，指定行列的值，不存在返回NULL
        /// </summary>
        /// <param name="blk">业务块序号</param>
        /// <param name="row">行号</param>
        /// <param name="col">列号</param>
        /// <returns></returns>
        public string GetColVal(int blk, int row, int col)
        {
            // blk, row and col are 1-based. A block or column below 1 returns null, while the row
            // is not range-checked, so a row past the end throws. Unlike the indexer, this creates
            // nothing and does not trim values, and reading a block makes it current.
            int blk0 = blk - 1;
            int col0 = col - 1;
            if (blk0 < 0 || col0 < 0)
                return null;
            BlockNow = blk;

            object obj = this.Tables[blk0].Rows[row - 1][col0];
            string retStr = obj.ToString();

            // An empty string or DBNull, whose text is empty, reads as a single space; "AB  "
            // comes back unchanged.
            if (obj == null || obj.ToString() == "")
            {
                return " ";
            }
            else
                return retStr;
        }
        public string GetColVal(String blk_name, int row, int col)
        {
            int iblk = this.Tables.IndexOf(blk_name);
            int icol = col - 1;
            return GetColVal(iblk + 1, row, icol + 1);
        }
        public String GetColVal(String blk_name, int row, string colname)
        {
            // An unknown block name throws at the column lookup; an unknown column name returns
            // null.
            int iblk = this.Tables.IndexOf(blk_name);
            int col = Tables[iblk].Columns.IndexOf(colname);
            
            return GetColVal(iblk + 1, row, col + 1);
        }
        /// <summary>
        /// 将目前的数据填充进数据集中
        /// </summary>
        /// <param name="i_ds"></param>
        public void GetBlockVal(DataSet i_ds)
        {
            //逐级检查块的信息
            String coltype = "";
            // Copies each block into a new DataTable added to i_ds in block order. The table name
            // is the block name upper-cased, or T plus the block index when the name is blank (T0,
            // T1, ...).
            for (int ibc = 0; ibc < blk_count; ++ibc)
            {
                String needBlockName = blk_name[ibc].ToUpper() ;
                if (needBlockName.Trim().Length == 0)
                {
                    needBlockName = "T" + ibc.ToString();
                }

                DataTable m_table = new DataTable(needBlockName);
                m_table.Columns.Clear();

                //获取每个列的名称
                for (int icc = 0; icc < this[ibc].Col; ++icc)
                {
                    DataColumn m_column = new DataColumn();
                    m_column.AllowDBNull = false;
                    // Caption and name come from the block's colcname and colname entries at this
                    // column position.
                    m_column.Caption = this[ibc].colcname[icc];
                    m_column.ColumnName = this[ibc].colname[icc];
                    if (blk_info[ibc].Columns[icc].ExtendedProperties.ContainsKey("PRECISION"))
                    {
                        coltype = blk_info[ibc].coltype[icc].ToString();
                        switch (coltype)
                        {
                            case "C":
                                m_column.DataType = Type.GetType("System.String");
                                break;
                            case "D":
                                m_column.DataType = Type.GetType("System.Double");
                                break;
                            case "I":
                                m_column.DataType = Type.GetType("System.Int32");
                                break;
                            default:
                                m_column.DataType = Type.GetType("System.String");
                                break;
                        }
                    }
                    else
                    {
                        m_column.DataType = blk_info[ibc].Columns[icc].DataType;
                    }
                    // A column that cannot be added, for example because of a duplicate name, is
                    // logged at Debug level and skipped.
                    try
                    {
                        m_table.Columns.Add(m_column);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex.ToString());
                    }
                }

                // Each cell is copied through the block's own indexer into a new row, and the row
                // is added only after all its cells are set.
                for (int ir = 0; ir < this[ibc].Row; ++ir)
                {
                    DataRow m_row = m_table.NewRow();
                    for (int ic = 0; ic < this[ibc].Col; ++ic)
                    {
                        m_row[ic] = this[ibc][ir, ic];
                    }
                    m_table.Rows.Add(m_row);
                }

                // AcceptChanges marks the copied rows Unchanged, so i_ds shows no pending edits.
                // Adding a table whose name i_ds already has throws.
                m_table.AcceptChanges();
                i_ds.Tables.Add(m_table);
            }
            i_ds.AcceptChanges();
        }

        #endregion
        #region XML
        /// <summary>
        /// 将EIInfo写入XML文件
        /// </summary>
        /// <param name="DataSetName">数据集名称</param>
        /// <param name="TableName">表名称</param>
        /// <param name="strnamespace">NAMESPACE</param>
        /// <param name="blk">BLOCK序号</param>
        /// <param name="filename">XML文件名</param>
        public void WriteXmlFile(String DataSetName, String TableName, String strnamespace, int blk, string filename)
        {
            System.Xml.XmlTextWriter writer = null;
            try
            {
                string colname, colvalue;
                // The file is created or overwritten and written as indented UTF-8.
                writer = new System.Xml.XmlTextWriter(filename, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;

                // Renaming block blk persists after the call. A name already used by another block
                // makes this throw before anything is written.
                Tables[blk - 1].TableName = TableName;
                writer.WriteStartDocument();
                writer.WriteStartElement(DataSetName, "");
                writer.WriteAttributeString("xmlns", strnamespace);
                // Writes every block from 1 through blk, not only blk. Each row becomes one
                // element named after its block, holding selected=true and one lower-cased element
                // per column.
                for (int j = 1; j <= blk; j++)
                {
                    for (int i = 0; i < Tables[j - 1].Rows.Count; i++)
                    {
                        writer.WriteStartElement(blk_name[j - 1], "");
                        writer.WriteElementString("selected", "true");
                        for (int k = 0; k < Tables[j - 1].Columns.Count; k++)
                        {
                            colname = GetColName(j, k + 1).ToLower();
                            // GetColVal returns a single space for empty cells and makes block j
                            // current, so the last block read is current after the call.
                            colvalue = GetColVal(j, i + 1, k + 1);
                            writer.WriteElementString(colname, colvalue);
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();

            }
            catch (Exception)
            {
                // The file is not written; the caller learns why.
                if (writer != null)
                    writer.Close();
                throw;
            }
        }
        /// <summary>
        /// Builds the XML as a string from block blk's table. Row and column loops run from 1 and
        /// mark each element selected=false.
        /// </summary>
        public string WriteXmlVal(String DataSetName, String TableName, String strnamespace, int blk)
        {
            // Unlike WriteXmlFile, only block blk is written, and every row element is named
            // TableName.
            string colname, colvalue;
            string retString = null;
            System.IO.StringWriter sw = new System.IO.StringWriter();
            // Because the writer targets a StringWriter, the XML declaration states the
            // StringWriter's UTF-16 encoding.
            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(sw);
            writer.WriteStartDocument();
            writer.WriteStartElement(DataSetName, "");
            writer.WriteAttributeString("xmlns", strnamespace);
            for (int i = 1; i <= Tables[blk - 1].Rows.Count; i++)
            {
                writer.WriteStartElement(TableName, "");
                writer.WriteElementString("selected", "false");
                for (int k = 1; k <= Tables[blk - 1].Columns.Count; k++)
                {
                    colname = GetColName(blk, k).ToLower();
                    // Empty cells come back as a single space, and reading makes block blk
                    // current.
                    colvalue = GetColVal(blk, i, k);
        
                    writer.WriteElementString(colname, colvalue);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
            retString = sw.ToString();
            writer.Flush();
            writer.Close();
        
            return (retString);
        }
        public void ReadXmlFile(int blk, string filename)
        {
            // Loads through DataSet.ReadXml, whose schema handling decides which tables receive
            // the data.
            ReadXml(filename);
        }
        public void ReadXmlStr(int blk, string xmlstring)
        {
            // col_name and col_value grow in steps of 500 entries; marray tracks col_value's
            // current capacity.
            string[] col_name = new string[500];
            string[] col_value = new string[500];
            int icol_name = 0;
            int icol_value = 0;
            int marray = 500;
            // A trace file of this name is created or overwritten in the current working directory
            // on every call. It receives the DOCTYPE, entity references, and the collected names
            // and values.
            System.IO.StreamWriter sw = new System.IO.StreamWriter("dtom042.txt");
            System.IO.StringReader s = new System.IO.StringReader(xmlstring);

            System.Xml.XmlTextReader rdr = new System.Xml.XmlTextReader(s);
            // With no resolver, external resources such as a referenced DTD are not fetched.
            rdr.XmlResolver = null;
            try
            {
                // Collects element names and text values in document order into two parallel lists.
                // Both grow in steps of 500.
                while (rdr.Read())
                {
                    switch (rdr.NodeType)
                    {
                        // Every element name is collected, including the root and the row element.
                        // Only Text nodes add values, so an element that is empty or holds only
                        // whitespace contributes a name but no value, and every later value
                        // shifts.
                        case System.Xml.XmlNodeType.Element:
                            if (icol_name >= col_name.Length)
                                Array.Resize(ref col_name, col_name.Length + 500);
                            col_name[icol_name++] = rdr.Name;
                            break;
                        case System.Xml.XmlNodeType.Text:
                            // When col_value is full, its entries are copied into an array 500
                            // entries larger.
                            while (icol_value >= marray)
                            {
                                string[] s_tmp = col_value;
                                col_value = new String[marray + 500];
                                int k;
                                for (k = 0; k < marray; k++)
                                    col_value[k] = s_tmp[k];
                                marray += 500;
                            }
                            col_value[icol_value++] = rdr.Value;
                            break;
                        case System.Xml.XmlNodeType.Comment:
                            break;
                        case System.Xml.XmlNodeType.XmlDeclaration:
                            break;
                        case System.Xml.XmlNodeType.Document:
                            break;
                        case System.Xml.XmlNodeType.DocumentType:
                            // DOCTYPE and entity references are only echoed to the trace file.
                            sw.WriteLine("<!DOCTYPE {0} [{1}]", rdr.Name, rdr.Value);
                            break;
                        case System.Xml.XmlNodeType.EntityReference:
                            sw.WriteLine(rdr.Name);
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            break;
                        case System.Xml.XmlNodeType.Attribute:
                            break;
                        case System.Xml.XmlNodeType.CDATA:
                            break;

                        case System.Xml.XmlNodeType.Entity:
                            break;
                        case System.Xml.XmlNodeType.ProcessingInstruction:
                            break;
                    }
                }


                // Keeps only the first row's names. Example: for names ds, r, selected, a, b, r,
                // selected, a, b, before_tag is r and the scan stops at index 5. The shift then
                // drops ds and r, leaving col_name as selected, a, b with icol_name 3.
                String before_tag;
                before_tag = col_name[1];
                int j;
                for (j = 2; j < icol_name; j++)
                {
                    if (col_name[j] == before_tag)
                    {
                        break;
                    }
                }
                icol_name = j;

                for (j = 2; j < icol_name; j++)
                {
                    col_name[j - 2] = col_name[j];
                }
                icol_name = icol_name - 2;

                sw.WriteLine("the complete array of col_name");
                for (j = 0; j < icol_name; j++)
                    sw.WriteLine(col_name[j]);
                sw.WriteLine("*****************************");
                // Index 0 is the selected flag, so data columns start at index 1. The names go to
                // block blk, where the values land.
                for (j = 1; j < icol_name; j++)
                    SetColName(blk, j, col_name[j]);

                sw.WriteLine("the complete array of COL_VALUE");
                for (j = 0; j < icol_value; j++)
                    sw.WriteLine(col_value[j]);
                sw.WriteLine("*****************************");
                // Despite its name, iblk_now counts output rows from 1 and advances only for
                // imported records.
                int iblk_now = 1;
                // Values form records of icol_name entries: with icol_name 3 and 6 values there
                // are 2 records, the second at indexes 3, 4 and 5. Only records whose first value
                // is exactly "true" are written, by column name, into consecutive rows of block
                // blk. Output from WriteXmlVal, flagged false, therefore adds names but no rows.
                for (j = 1; j <= icol_value / icol_name; j++)
                {
                    if (col_value[(j - 1) * icol_name] == "true")
                    {
                        for (int ii = 1; ii < icol_name; ii++)
                            SetColVal(blk, iblk_now, col_name[ii], col_value[(j - 1) * icol_name + ii]);
                        iblk_now++;
                    }
                }
                // Writes the values of the imported records to the trace file.
                for (j = 1; j <= icol_value / icol_name; j++)
                {
                    if (col_value[(j - 1) * icol_name] == "true")
                    {
                        for (int ii = 1; ii < icol_name; ii++)
                            sw.WriteLine(col_value[(j - 1) * icol_name + ii]);
                    }
                }
            }
            finally
            {
                // Both the reader and the trace writer are closed even when parsing or writing
                // throws.
                rdr.Close();
                sw.Close();
            }
        }
        #endregion
        #region Block克隆
        /// <summary>
        /// Rebuilds o_blk from i_blk. o_blk's tables are cleared, then each block is recreated as
        /// TABLE0, TABLE1, ... with the same column names, and every cell is copied as text through
        /// GetColVal and SetColVal. Empty cells arrive as a single space, both objects end with
        /// their last copied block current, and the result is always true.
        /// </summary>
        public bool BlockClone(EIInfo i_blk, EIInfo o_blk)
        {
            o_blk.Tables.Clear();
            for (int i = 0; i < i_blk.blk_count; i++)
            {
                o_blk.Tables.Add(new EIBlock());
                // The new block is the last table, so its 1-based number is i + 1.
                o_blk.SetBlkName(i + 1, "TABLE" + i.ToString());
                for (int j = 1; j <= i_blk.blk_info[i].Col; j++)
                {
                    o_blk.SetColName(i + 1, j, i_blk.GetColName(i + 1, j));
                }
                for (int j = 1; j <= i_blk.blk_info[i].Row; j++)
                {
                    for (int k = 1; k <= i_blk.blk_info[i].Col; k++)
                    {
                        o_blk.SetColVal(i + 1, j, k, i_blk.GetColVal(i + 1, j, k));
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Public entry point; it always trims string cells and fills empty decimal cells before
        /// converting.
        /// </summary>
        public void ConvertToStrongType(DataSet dsDest)
        {
            ConvertToStrongType(dsDest, true);
        }

        /// <summary>
        /// 将前置导入的数据类型半强类型（所有类型全部是string or int）转为强类型。
        /// </summary>
        /// <param name="dsDest">目标Dataset，默认应该为用户自定义的强类型DataSet</param>
        /// <param name="trimEmpty">是否对全是空的行和列去除不同步.注意的是，如果启用了此功能，对原始数据的操作会存在有较大的性能影响！</param>
        /// <remarks>已知情况：1、原来为空（string.Empty or null or DBNull.Value）的值在转换后会被设置为0 2、不处理二级列(展示，编辑，代码，类型)的类型转换 3、第一个rowState为added的行不能导入</remarks>
        private void ConvertToStrongType(DataSet dsDest, bool trimEmpty)
        {
            // Only blocks whose table name also exists in dsDest are converted; the others are
            // skipped.
            for (int i = 0; i < this.blk_count; i++)
            {
                if (dsDest.Tables.Contains(this.Tables[i].TableName))
                {
                    // Trimming modifies this object's own cells. String cells lose surrounding
                    // spaces, so " " becomes empty, and null or DBNull decimal cells become 0.
                    if (trimEmpty)
                    {
                        this.Tables[i].BeginInit();
                        for (int col = 0; col < this.Tables[i].Columns.Count; col++)
                        {
                            if (this.Tables[i].Columns[col].DataType == typeof(string))
                            {
                                for (int row = 0; row < this.Tables[i].Rows.Count; row++)
                                {
                                    if (this.Tables[i].Rows[row][col] != null && this.Tables[i].Rows[row][col] != DBNull.Value)
                                    {
                                        this.Tables[i].Rows[row].BeginEdit();
                                        this.Tables[i].Rows[row][col] = this.Tables[i].Rows[row][col].ToString().Trim();
                                        this.Tables[i].Rows[row].EndEdit();
                                    }
                                }
                            }
                            else if (this.Tables[i].Columns[col].DataType == typeof(decimal))
                            {
                                for (int row = 0; row < this.Tables[i].Rows.Count; row++)
                                {
                                    if (this.Tables[i].Rows[row][col] == null || this.Tables[i].Rows[row][col] == DBNull.Value)
                                    {
                                        this.Tables[i].Rows[row].BeginEdit();
                                        this.Tables[i].Rows[row][col] = 0;
                                        this.Tables[i].Rows[row].EndEdit();
                                    }
                                }
                            }
                        }
                        this.Tables[i].EndInit();
                    }
                    // Compares each destination column with the source column of the same name.
                    // DateTime and bool mismatches are collected for ConvertNew. Any other type
                    // mismatch ends the scan and sends the whole table through ConvertOld.
                    var useOtherMethod = false;
                    var tableDest = dsDest.Tables[this.Tables[i].TableName];
                    tableDest.CaseSensitive = false;
                    var listDateCols = new List<string>();
                    var listBoolCols = new List<string>();
                    //检查列和列定义是否存在冲突
                    for (int col = 0; col < tableDest.Columns.Count; col++)
                    {
                        var colName = tableDest.Columns[col].ColumnName;
                        if (this.Tables[i].Columns.Contains(colName) && this.Tables[i].Columns[colName].DataType != tableDest.Columns[col].DataType)
                        {
                            if (tableDest.Columns[col].DataType == typeof(DateTime))
                            {
                                listDateCols.Add(tableDest.Columns[col].ColumnName);
                            }
                            else if (tableDest.Columns[col].DataType == typeof(bool))
                            {
                                listBoolCols.Add(tableDest.Columns[col].ColumnName);
                            }
                            else
                            {
                                useOtherMethod = true;
                                break;
                            }
                        }
                    }
                    if (useOtherMethod)
                    {
                        // ConvertOld fills a schema-only clone of the destination, which is then
                        // merged into it with changes preserved and extra columns ignored.
                        var tableEmpty = tableDest.Clone();
                        tableDest.CaseSensitive = false;
                        this.Tables[i].CaseSensitive = false;
                        ConvertOld(Tables[i], tableEmpty);
                        dsDest.Tables[this.Tables[i].TableName].Merge(tableEmpty,true,MissingSchemaAction.Ignore);
                    }
                    else
                    {
                        // Conflicting date and bool columns are converted inside the source table
                        // itself and merged from there.
                        ConvertNew(this.Tables[i], dsDest.Tables[this.Tables[i].TableName], listDateCols, listBoolCols);
                    }
                }
            }
        }

        /// <summary>
        /// Temporarily swaps each conflicting source column for a typed one. The original is
        /// renamed with the _TEMP_OLD suffix and a new DateTime or bool column takes its name, so
        /// Merge matches by name and ignores the suffixed columns. The source must not already
        /// contain a column with such a suffixed name.
        /// </summary>
        private static void ConvertNew(DataTable tableSource, DataTable tableDest, List<string> listDateCols, List<string> listBoolCols)
        {
            tableSource.CaseSensitive = false;
            tableDest.CaseSensitive = false;
            //将原始冲突的列改为临时列
            for (int col = 0; col < listDateCols.Count; col++)
            {
                tableSource.Columns[listDateCols[col]].ColumnName = listDateCols[col] + "_TEMP_OLD";
                tableSource.Columns.Add(listDateCols[col], typeof(DateTime));
            }
            for (int col = 0; col < listBoolCols.Count; col++)
            {
                tableSource.Columns[listBoolCols[col]].ColumnName = listBoolCols[col] + "_TEMP_OLD";
                tableSource.Columns.Add(listBoolCols[col], typeof(bool));
            }

            // An empty culture name gives the invariant culture, so parsing does not depend on
            // machine settings.
            var culture = new System.Globalization.CultureInfo("");
            for (int col = 0; col < listDateCols.Count; col++)
            {
                var strColNameOri = listDateCols[col];
                var strColNameNew = strColNameOri + "_TEMP_OLD";
                int colOri = tableSource.Columns.IndexOf(strColNameOri);
                int colNew = tableSource.Columns.IndexOf(strColNameNew);
                for (int row = 0; row < tableSource.Rows.Count; row++)
                {
                    try
                    {
                        var valueTemp = tableSource.Rows[row][colNew].ToString();
                        DateTime dtTemp;
                        // Chooses the format by length: 8 characters as yyyyMMdd, 14 as
                        // yyyyMMddHHmmss, empty as DBNull, and anything else through general
                        // invariant parsing. A value that fails to parse becomes DBNull. A single
                        // space, which other parts of this class write for empty cells, has length
                        // 1 and also ends as DBNull.
                        if (valueTemp.Length == 8)
                        {
                            dtTemp = DateTime.ParseExact(valueTemp, "yyyyMMdd", culture);
                            tableSource.Rows[row][colOri] = dtTemp;
                        }
                        else if (valueTemp.Length == 14)
                        {
                            dtTemp = DateTime.ParseExact(valueTemp, "yyyyMMddHHmmss", culture);
                            tableSource.Rows[row][colOri] = dtTemp;

                        }
                        else if (valueTemp.Length == 0)
                        {
                            tableSource.Rows[row][colOri] = DBNull.Value;
                        }
                        else
                        {
                            dtTemp = DateTime.Parse(valueTemp, culture);
                            tableSource.Rows[row][colOri] = dtTemp;
                        }
                    }
                    catch
                    {
                        tableSource.Rows[row][colOri] = DBNull.Value;
                    }
                }
            }
            for (int col = 0; col < listBoolCols.Count; col++)
            {
                var strColNameOri = listBoolCols[col];
                var strColNameNew = strColNameOri + "_TEMP_OLD";
                int colOri = tableSource.Columns.IndexOf(strColNameOri);
                int colNew = tableSource.Columns.IndexOf(strColNameNew);
                for (int row = 0; row < tableSource.Rows.Count; row++)
                {
                    try
                    {
                        var value = false;
                        var valueTemp = tableSource.Rows[row][colNew].ToString();
                        // Only the exact text "1" gives true; "0", "true", "Y" and a single space
                        // all give false.
                        if (valueTemp.Equals("1"))
                        {
                            value = true;
                        }
                        tableSource.Rows[row][colOri] = value;
                    }
                    catch
                    {
                        tableSource.Rows[row][colOri] = DBNull.Value;
                    }
                }
            }

            // Merge runs only when there are rows. Rows are matched by primary key where the
            // destination has one and appended otherwise.
            if (tableSource.Rows.Count > 0)
            {
                tableDest.Merge(tableSource, true, MissingSchemaAction.Ignore);
            }

            //将原始冲突的列改回为正常列名
            for (int col = 0; col < listDateCols.Count; col++)
            {
                // Drops the typed columns and gives the originals back their names. Because the
                // originals never moved, the source's schema and column order are restored.
                tableSource.Columns.Remove(listDateCols[col]);
                tableSource.Columns[listDateCols[col] + "_TEMP_OLD"].ColumnName = listDateCols[col];
            }
            for (int col = 0; col < listBoolCols.Count; col++)
            {
                tableSource.Columns.Remove(listBoolCols[col]);
                tableSource.Columns[listBoolCols[col] + "_TEMP_OLD"].ColumnName = listBoolCols[col];
            }
        }

        /// <summary>
        /// Builds one destination row per source row and fills them column by column; the rows are
        /// added to tableDest only once all columns are filled.
        /// </summary>
        private static void ConvertOld(DataTable tableSource, DataTable tableDest)
        {
            var culture = new System.Globalization.CultureInfo("");
            int row, col;
            int colsource;
            string strTmp = "";
            bool ok;

            var iblk_row = tableSource.Rows.Count;
            DataRow[] m_row = new DataRow[iblk_row];
            for (row = 0; row < iblk_row; ++row)
            {
                m_row[row] = tableDest.NewRow();
            }
            for (col = 0; col < tableDest.Columns.Count; ++col)
            {
                // A destination column with no same-named source column is left at its default in
                // every new row.
                colsource = tableSource.Columns.IndexOf(tableDest.Columns[col].ColumnName);
                if (colsource < 0)
                    continue;
                for (row = 0; row < iblk_row; ++row)
                {
                    // Date columns follow the same length rules as ConvertNew, and bool columns
                    // take true only from "1".
                    if (tableDest.Columns[col].DataType == typeof(DateTime) && tableSource.Columns[colsource].DataType != typeof(DateTime))
                    {
                        try
                        {
                            strTmp = tableSource.Rows[row][colsource].ToString();
                            DateTime t;
                            if (strTmp.Length == 8)
                            {
                                t = DateTime.ParseExact(strTmp, "yyyyMMdd", culture);
                                m_row[row][col] = t;
                            }
                            else if (strTmp.Length == 14)
                            {
                                t = DateTime.ParseExact(strTmp, "yyyyMMddHHmmss", culture);
                                m_row[row][col] = t;
                            }
                            else if (strTmp.Length == 0)
                            {
                                m_row[row][col] = DBNull.Value;
                            }
                            else
                            {
                                t = DateTime.Parse(strTmp, culture);
                                m_row[row][col] = t;
                            }
                        }
                        catch
                        {
                            m_row[row][col] = DBNull.Value;
                        }
                    }
                    else if (tableDest.Columns[col].DataType == typeof(bool) && tableSource.Columns[colsource].DataType != typeof(bool))
                    {
                        ok = false;
                        strTmp = tableSource.Rows[row][colsource].ToString();
                        if (strTmp.Equals("1"))
                        {
                            ok = true;
                        }
                        m_row[row][col] = ok;
                    }
                    else
                    {
                        // Other values are assigned as they stand, so the DataRow does any
                        // conversion. It throws for text it cannot convert to the column type, for
                        // example "abc" into an Int32 column.
                        m_row[row][col] = tableSource.Rows[row][colsource];
                    }
                }
            }
            for (row = 0; row < iblk_row; ++row)
            {
                tableDest.Rows.Add(m_row[row]);
            }
        }
        #endregion


        #region 序列化类
        /// <summary>
        /// Fixed-size record of MAX_BLOCK - 1 block and function names (63 pairs while MAX_BLOCK is
        /// 64) plus three key name/value pairs. The arrays are sized when each record is created,
        /// but the loops re-read MAX_BLOCK every time, so MAX_BLOCK must not change once records
        /// exist.
        /// </summary>
        [Serializable]
        public class eiinfo_ed
        {
            #region 属性
            public String[] fblk_name = new String[EI.EIInfo.MAX_BLOCK - 1];
            public String[] func_name = new String[EI.EIInfo.MAX_BLOCK - 1];
            public String[] pk_name = new String[3];
            public String[] pk_val = new String[3];
            #endregion
            #region
            public eiinfo_ed()
            {
                // Every entry starts as a single space rather than null.
                for (int i = 0; i < EIInfo.MAX_BLOCK - 1; i++)
                {
                    func_name[i] = " ";
                    fblk_name[i] = " ";
                }
                for (int i = 0; i < 3; i++)
                {
                    pk_name[i] = " ";
                    pk_val[i] = " ";
                }
            }
            #endregion

            public void Serialize(System.IO.BinaryWriter bw, Encoding encoding)
            {
                // Each string is written as a 4-byte little-endian byte count followed by its
                // bytes: block and function names alternate, then the key pairs follow. With all
                // defaults and a one-byte space, the 132 strings take 5 bytes each, 660 bytes in
                // all. A null entry makes GetByteCount throw.
                for (int i = 0; i < EIInfo.MAX_BLOCK - 1; ++i)
                {
                    bw.Write(encoding.GetByteCount(fblk_name[i]));
                    bw.Write(encoding.GetBytes(fblk_name[i]));
                    bw.Write(encoding.GetByteCount(func_name[i]));
                    bw.Write(encoding.GetBytes(func_name[i]));
                }
                for (int i = 0; i < 3; ++i)
                {
                    bw.Write(encoding.GetByteCount(pk_name[i]));
                    bw.Write(encoding.GetBytes(pk_name[i]));
                    bw.Write(encoding.GetByteCount(pk_val[i]));
                    bw.Write(encoding.GetBytes(pk_val[i]));
                }
            }

            public void Deserialize(System.IO.BinaryReader br, Encoding encoding)
            {
                int i_len;

                // Reads in the same order, so the record must have been written with the same
                // MAX_BLOCK. ReadInt32 throws at end of stream, while ReadBytes may return fewer
                // bytes than requested.
                for (int i = 0; i < EIInfo.MAX_BLOCK - 1; ++i)
                {
                    i_len = br.ReadInt32();
                    fblk_name[i] = encoding.GetString(br.ReadBytes(i_len));
                    i_len = br.ReadInt32();
                    func_name[i] = encoding.GetString(br.ReadBytes(i_len));
                }
                for (int i = 0; i < 3; ++i)
                {
                    i_len = br.ReadInt32();
                    pk_name[i] = encoding.GetString(br.ReadBytes(i_len));
                    i_len = br.ReadInt32();
                    pk_val[i] = encoding.GetString(br.ReadBytes(i_len));
                }

            }
        }
        /// <summary>
        /// A view over the owning EIInfo's ExtendedProperties with no storage of its own. With no
        /// owner, getters return a single space, 0 or LAYER_DEFAULT, and setters do nothing.
        /// </summary>
        [Serializable]
        public class eiinfo_sys
        {

            #region 属性

            /// <summary>
            /// Null when the view was constructed without an owner.
            /// </summary>
            private EIInfo _eiinfo;

            public String datetime
            {
                // A missing key reads as null; a value that is not a string makes the cast throw.
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["DATETIME"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["DATETIME"] = value; } }
            }
            public int flag
            {
                // Stored as text, so setting 5 stores "5". Convert.ToInt32 reads a missing value
                // as 0 and throws on non-numeric text.
                get { if(_eiinfo != null) { return Convert.ToInt32(_eiinfo.ExtendedProperties["FLAG"]); } else return 0; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["FLAG"] = value.ToString(); } }
            }
            public String fore_ip
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["FORE_IP"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["FORE_IP"] = value; } }
            }
            public String fore_mac
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["FORE_MAC"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["FORE_MAC"] = value; } }
            }
            public String fore_machine
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["FORE_MACHINE"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["FORE_MACHINE"] = value; } }
            }
            public String formname
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["FORMNAME"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["FORMNAME"] = value; } }
            }
            public String msg
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["MSG"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["MSG"] = value; } }
            }
            /// <summary>
            /// sysmsg is not among the values SetSys copies.
            /// </summary>
            public String sysmsg
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["SYSMSG"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["SYSMSG"] = value; } }
            }
            public int sqlcode
            {
                get { if (_eiinfo != null) { return Convert.ToInt32(_eiinfo.ExtendedProperties["SQLCODE"]); } else return 0; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["SQLCODE"] = value.ToString(); } }
            }
            public String sqlmes
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["SQLMES"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["SQLMES"] = value; } }
            }
            public String svc_name
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["SVC_NAME"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["SVC_NAME"] = value; } }
            }
            public String userid
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["USERID"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["USERID"] = value; } }
            }
            public String username
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["USERNAME"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["USERNAME"] = value; } }
            }
            public String company_name
            {
                // COMPANY_NAME exists only if the constructor found a value or a setter added it;
                // otherwise this getter returns null.
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["COMPANY_NAME"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["COMPANY_NAME"] = value; } }
            }
            public String company_code
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["COMPANY_CODE"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["COMPANY_CODE"] = value; } }
            }
            public String culture
            {
                get { if (_eiinfo != null) { return (String)_eiinfo.ExtendedProperties["CULTURE"]; } else return " "; }
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["CULTURE"] = value; } }
            }
            public LayerType layer
            {
                // Parses the stored text and casts it to LayerType without checking that the value
                // is defined: "2" gives (LayerType)2.
                get { if (_eiinfo != null) { return (LayerType)Convert.ToInt32(_eiinfo.ExtendedProperties["LAYER"]); } else return LayerType.LAYER_DEFAULT; }
                // Stored as the enum's number, which the getter parses.
                set { if (_eiinfo != null) { _eiinfo.ExtendedProperties["LAYER"] = Convert.ToString((int)value); } }
            }
            #endregion

            /// <summary>
            /// Passing null gives a detached view whose getters return defaults.
            /// </summary>
            public eiinfo_sys(EIInfo eiinfo)
            {
                _eiinfo = eiinfo;
            }
        }

        #endregion
    }
}
