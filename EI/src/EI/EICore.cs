/*
 * Converts a DataSet to and from a compact binary layout. The export path writes the set name and
 * its extended properties, then for each table its properties, its column headers, one data block
 * per column and the primary key ordinals. The import path reads the same fields back in the same
 * order and rebuilds typed columns and rows. Both sides use one numeric code per column type (1 to
 * 16 and 20), so a code added on one side needs the matching case on the other. Strings are
 * written as a 4-byte byte count followed by the encoded bytes, and the reader must use the
 * writer's encoding. Before each read loop, the reader checks counts against the bytes left in a
 * seekable stream through ReadCount and EnsureAvailable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace EI
{
	/// <summary>
	/// Keeps no fields; every call works only on the DataSet and the reader or writer passed to it.
	/// </summary>
	public class EICore
	{
		#region Export Methods

		/// <summary>
		/// Writes the whole DataSet to bw in the order InternalDeserialize reads it. The same
		/// encoding must be used on both sides, and the one-argument reader always uses UTF-8.
		/// Nothing is flushed or closed here, so the caller owns bw and its stream.
		/// </summary>
		public static void InternelSerialize(DataSet ds, BinaryWriter bw, Encoding encoding)
		{
			// The prefix is the byte count, not the character count: "Ünits" has 5 characters but
			// writes 6 in UTF-8, followed by those 6 bytes.
			bw.Write(encoding.GetByteCount(ds.DataSetName));
			bw.Write(encoding.GetBytes(ds.DataSetName));

			bw.Write(ds.ExtendedProperties.Count);

			// Keys are cast to string, so a non-string key throws InvalidCastException. Values are
			// stored through ToString and come back as strings, so an int 5 is read back as "5".
			foreach (System.Collections.DictionaryEntry de in ds.ExtendedProperties)
			{
				bw.Write(encoding.GetByteCount((string)de.Key));
				bw.Write(encoding.GetBytes((string)de.Key));
				bw.Write(encoding.GetByteCount(de.Value.ToString()));
				bw.Write(encoding.GetBytes(de.Value.ToString()));
			}

			int TableCount = ds.Tables.Count;
			bw.Write(TableCount);
			for (int t = 0; t < TableCount; t++)
			{
				// A copy with its changes accepted leaves out rows deleted but not yet accepted,
				// whose current values cannot be read.
				DataTable _dt = ds.Tables[t].Copy();
				_dt.AcceptChanges();
				bw.Write(encoding.GetByteCount(_dt.TableName));
				bw.Write(encoding.GetBytes(_dt.TableName));

				bw.Write(_dt.ExtendedProperties.Count);

				foreach (System.Collections.DictionaryEntry de in _dt.ExtendedProperties)
				{
					bw.Write(encoding.GetByteCount((string)de.Key));
					bw.Write(encoding.GetBytes((string)de.Key));
					bw.Write(encoding.GetByteCount(de.Value.ToString()));
					bw.Write(encoding.GetBytes(de.Value.ToString()));
				}

				// Taken from the accepted copy, so deleted rows are not counted. The same count is
				// written again before each column block, and the reader rejects any block whose
				// count differs.
				int RowCount = _dt.Rows.Count;
				bw.Write(RowCount);

				int ColumnCount = _dt.Columns.Count;
				bw.Write(ColumnCount);

				// Keeps each column's type code from the header pass so the data pass writes the
				// same code without mapping the type again.
				List<int> _ListColumnType = new List<int>();

				//Column
				for (int c = 0; c < ColumnCount; c++)
				{
					DataColumn _col = _dt.Columns[c];
					int _ColType = 0;
					// Maps the column's CLR type to the shared code; the reader's switch on the
					// same numbers must stay in step with this one.
					switch (Type.GetTypeCode(_col.DataType))
					{
						case TypeCode.Char:
							_ColType = 1;
							break;
						case TypeCode.SByte:
							_ColType = 2;
							break;
						case TypeCode.Int16:
							_ColType = 3;
							break;
						case TypeCode.Int32:
							_ColType = 4;
							break;
						case TypeCode.Int64:
							_ColType = 5;
							break;
						case TypeCode.Byte:
							_ColType = 6;
							break;
						case TypeCode.UInt16:
							_ColType = 7;
							break;
						case TypeCode.UInt32:
							_ColType = 8;
							break;
						case TypeCode.UInt64:
							_ColType = 9;
							break;
						case TypeCode.Single:
							_ColType = 10;
							break;
						case TypeCode.Double:
							_ColType = 11;
							break;
                        case TypeCode.String:
                            _ColType = 12;
                            break;
                        case TypeCode.Decimal:
                            _ColType = 13;
                            break;

                        case TypeCode.DateTime:
                            _ColType = 14;
                            break;

                        case TypeCode.Boolean:
                            _ColType = 20;
                            break;
                        default:
                            // TimeSpan and byte[] both report TypeCode.Object, so they are told
                            // apart by type name.
                            if (_col.DataType.Name == "TimeSpan")
                            {
                                _ColType = 15;
                            }
                            else if (_col.DataType.Name == "Byte[]")
                            {
                                _ColType = 16;
                            }
                            else
                            {
                                // Any other type, for example Guid, falls to code 12 and its
                                // values are written through ToString, so the column is read back
                                // as a string column rather than its original type.
                                _ColType = 12;
                            }
                            break;
                    }
					_ListColumnType.Add(_ColType);

					bw.Write(_ColType);
					bw.Write(encoding.GetByteCount(_col.ColumnName));
					bw.Write(encoding.GetBytes(_col.ColumnName));
				}

				// Second pass writes one block per column: type code, caption, MaxLength, two zero
				// ints, the row count, one value slot per row and one null flag byte per row.
				for (int c = 0; c < ColumnCount; c++)
				{
					DataColumn _col = _dt.Columns[c];
					int _ColType = _ListColumnType[c];
					bw.Write(_ColType);

                    bw.Write(encoding.GetByteCount(_col.Caption));
                    bw.Write(encoding.GetBytes(_col.Caption));
					bw.Write(_col.MaxLength);
					// The two zeros are read back as the PRECISION and DECIMAL extended properties
					// of the column.
					bw.Write(0);
					bw.Write(0);

					// Repeated in every block so the reader can check each column against the
					// table's row count.
					bw.Write(RowCount);
					// Null cells still get a value slot (zero, '\0' or an empty length) so each
					// row keeps its place. The real null state comes from the flag bytes written
					// after the values.
					switch (_ColType)
					{
						case 1:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write('\0');
								}
								else
								{
									char _o = (char)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 2:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write((sbyte)0);
								}
								else
								{
									sbyte _o = (sbyte)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 3:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write((short)0);
								}
								else
								{
									short _o = (short)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 4:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write(0);
								}
								else
								{
									int _o = (int)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 5:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write((long)0);
								}
								else
								{
									long _o = (long)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 6:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write((byte)0);
								}
								else
								{
									byte _o = (byte)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 7:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write((ushort)0);
								}
								else
								{
									ushort _o = (ushort)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 8:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write((uint)0);
								}
								else
								{
									uint _o = (uint)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 9:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write((UInt64)0);
								}
								else
								{
									UInt64 _o = (UInt64)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 10:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write((Single)0);
								}
								else
								{
									Single _o = (Single)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 11:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									bw.Write((double)0);
								}
								else
								{
									double _o = (double)_dt.Rows[r][c];
									bw.Write(_o);
								}
							}
							break;
						case 12:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
									// A null string writes a zero length; the reader decodes that
									// as an empty string, and its null flag then replaces it with
									// DBNull.
									bw.Write((uint)0);
								}
								else
								{
									string _o = _dt.Rows[r][c].ToString();
									bw.Write(encoding.GetByteCount(_o));
									bw.Write(encoding.GetBytes(_o));
								}
							}
							break;
						case 13:
							for (int r = 0; r < RowCount; r++)
							{
								if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
								{
                                    // Each decimal cell is a 16-byte record: a null byte, a second
                                    // byte, sign, scale, then three 32-bit mantissa words. Null
                                    // cells put 1 in the first byte and zeros elsewhere, and the
                                    // reader builds a value only when that byte is 0.
                                    bw.Write((byte)1);
                                    bw.Write((byte)0);
                                    bw.Write((byte)0);
                                    bw.Write((byte)0);
									bw.Write(0);
									bw.Write(0);
									bw.Write(0);
								}
								else
								{
                                    decimal _o = (decimal)_dt.Rows[r][c];
									// GetBits returns lo, mid, hi and flags, where bit 31 of flags
									// is the sign and bits 16 to 23 the scale. For 1.25m the bits
									// are {125, 0, 0, 0x00020000}, so this writes sign 0, scale 2
									// and lo 125.
									int[] _bits = Decimal.GetBits(_o);
									bw.Write((byte)0);
									bw.Write((byte)1);
									bw.Write((byte)((_bits[3] >> 31) & 0x1));
                                    bw.Write((byte)((_bits[3] >> 16) & 0xFF));
									bw.Write(_bits[0]);
									bw.Write(_bits[1]);
									bw.Write(_bits[2]);
								}
							}
							break;

                        case 14:
                            for (int r = 0; r < RowCount; r++)
                            {
                                if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
                                {
                                    bw.Write((UInt64)0);
                                }
                                else
                                {
                                    DateTime _d = (DateTime)_dt.Rows[r][c];
                                    // Only the Ticks are written, so DateTimeKind is not kept and
                                    // the reader rebuilds every value with Kind Unspecified.
                                    bw.Write((UInt64)_d.Ticks);
                                }
                            }
                            break;

                        case 15:
                            for (int r = 0; r < RowCount; r++)
                            {
                                if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
                                {
                                    bw.Write((UInt64)0);
                                }
                                else
                                {
                                    TimeSpan _ts = (TimeSpan)_dt.Rows[r][c];
                                    // TimeSpan ticks can be negative, so they are written signed
                                    // and read back with ReadInt64. The null case writes the same
                                    // 8 zero bytes.
                                    bw.Write(_ts.Ticks);
                                }
                            }
                            break;
                        case 16:
                            for (int r = 0; r < RowCount; r++)
                            {
                                if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
                                {
                                    // A null array writes a zero length and no bytes; the reader
                                    // then reads an empty array before the null flag replaces it.
                                    bw.Write((UInt32)0);
                                }
                                else
                                {
                                    byte[] _b = (byte[])_dt.Rows[r][c];
                                    // Length prefix first, because Write(byte[]) writes only the
                                    // raw bytes without a length of its own.
                                    bw.Write(_b.Length);
                                    bw.Write(_b);
                                }
                            }
                            break;
                        case 20:
                            for (int r = 0; r < RowCount; r++)
                            {
                                if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
                                {
                                    // Each boolean takes one byte: 1 for true, 0 for false or
                                    // null. The reader turns any nonzero byte into true.
                                    bw.Write((sbyte)0);
                                }
                                else
                                {
                                    bool _o = (bool)_dt.Rows[r][c];
                                    if(_o)
                                    {
                                       bw.Write((sbyte)1);
                                    }
                                    else
                                    {
                                        bw.Write((sbyte)0);
                                    }
                                }
                            }
                            break;
                    }

					// One flag byte per row after all of the column's values: 1 for null, 0
					// otherwise. The reader applies these after it has read the values, so they
					// override whatever was in the value slot.
					for (int r = 0; r < RowCount; r++)
					{
						if (_dt.Rows[r][c] == DBNull.Value || _dt.Rows[r][c] == null)
                            bw.Write((byte)1); //1
						else
                            bw.Write((byte)0); //0
					}
				}

				//primary key
                int _primary_key_count = _dt.PrimaryKey.Length;
				// Key columns are stored by ordinal, which matches the column order the reader
				// rebuilds. A table without a key writes 0.
				bw.Write(_primary_key_count);
				for (int c = 0; c < _primary_key_count; c++)
				{
					int ordinal = _dt.PrimaryKey[c].Ordinal;
					bw.Write(ordinal);
				}

				_ListColumnType.Clear();
			}
		}

		#endregion

		#region Import Methods

		/// <summary>
		/// Always decodes as UTF-8, so the data must have been written with a UTF-8 encoding. The
		/// reader is not disposed, which leaves the stream open for the caller.
		/// </summary>
		public static DataSet InternalDeserialize(MemoryStream stream)
		{
			DataSet ds = new DataSet();
			Encoding encoding = Encoding.UTF8;
			BinaryReader br = new BinaryReader(stream, encoding);
			InternalDeserialize(ds, br, encoding);
			return ds;
		}

		/// <summary>
		/// Reads fields in exactly the order InternelSerialize writes them, so any reordering on
		/// one side must be repeated on the other. Each count passes through ReadCount, so on a
		/// seekable stream a corrupt or truncated count fails with EndOfStreamException before its
		/// loop or allocation starts.
		/// </summary>
		public static void InternalDeserialize(DataSet ds, BinaryReader br, Encoding encoding)
		{
			int _StringLength = 0;

			// The second argument is the least number of bytes each counted item takes: 1 per
			// string byte, 8 per property entry (two 4-byte length prefixes) and 4 per table.
			_StringLength = ReadCount(br, 1);
			ds.DataSetName = encoding.GetString(br.ReadBytes(_StringLength));

			int _Count = ReadCount(br, 8);
			for (int d = 0; d < _Count; d++)
			{
				_StringLength = ReadCount(br, 1);
				string _key = encoding.GetString(br.ReadBytes(_StringLength));
				_StringLength = ReadCount(br, 1);
				string _value = encoding.GetString(br.ReadBytes(_StringLength));

				// Values come back as strings whatever their type was on export. A repeated key
				// throws ArgumentException from the underlying Hashtable.
				ds.ExtendedProperties.Add(_key, _value);
			}

			int _tableCount = ReadCount(br, 4);
            for (int t = 0; t < _tableCount; t++)
            {
                EIBlock _dt = new EIBlock();
				// The table joins ds before it is named and filled.
				ds.Tables.Add(_dt);
				_StringLength = ReadCount(br, 1);
                string _TableName = encoding.GetString(br.ReadBytes(_StringLength));
                _dt.TableName = _TableName;
				_Count = ReadCount(br, 8);
				for (int d = 0; d < _Count; d++)
				{
					_StringLength = ReadCount(br, 1);
					string _key = encoding.GetString(br.ReadBytes(_StringLength));
					_StringLength = ReadCount(br, 1);
					string _value = encoding.GetString(br.ReadBytes(_StringLength));

					_dt.ExtendedProperties.Add(_key, _value);
				}

				// The row count gets no check of its own (0 bytes each). The next check multiplies
				// rows by columns, because every cell needs at least its null flag byte: 1000 rows
				// by 20 columns needs at least 20000 bytes left.
				int _RowCount = ReadCount(br, 0);
				// 8 bytes per column covers a header's type code and name length prefix.
				int _ColumnCount = ReadCount(br, 8);
				EnsureAvailable(br, _RowCount, _ColumnCount);

				for (int c = 0; c < _ColumnCount; c++)
				{
					DataColumn _col = _dt.Columns.Add();
					// A code not listed below leaves the column's default string type in place.
					int _ColType = (int)br.ReadUInt32();
					switch (_ColType)
					{
						case 1:
							_col.DataType = typeof(System.Char);
							break;

						case 2:
							_col.DataType = typeof(System.SByte);
							break;

						case 3:
							_col.DataType = typeof(System.Int16);
							break;

						case 4:
							_col.DataType = typeof(System.Int32);
							break;

						case 5:
							_col.DataType = typeof(System.Int64);
							break;
						case 6:
							_col.DataType = typeof(System.Byte);
							break;

						case 7:
							_col.DataType = typeof(System.UInt16);
							break;

						case 8:
							_col.DataType = typeof(System.UInt32);
							break;

						case 9:
							_col.DataType = typeof(System.UInt64);
							break;
						case 10:
							_col.DataType = typeof(System.Single);
							break;

						case 11:
							_col.DataType = typeof(System.Double);
							break;

						case 12:
							_col.DataType = typeof(System.String);
							break;
						case 13:
							_col.DataType = typeof(System.Decimal);
							break;

						case 14:
							_col.DataType = typeof(System.DateTime);
							break;

						case 15:
							_col.DataType = typeof(System.TimeSpan);
							break;

						case 16:
							_col.DataType = typeof(System.Byte[]);
							break;

                        case 20:
                            _col.DataType = typeof(System.Boolean);
                            break;
					}

                    _StringLength = ReadCount(br, 1);
					_col.ColumnName = encoding.GetString(br.ReadBytes(_StringLength));
				}

                // Every row is created before any value is read because values arrive column by
                // column. BeginEdit keeps each row in edit mode, so constraint checks and change
                // events wait until EndEdit.
                for (int r = 0; r < _RowCount; r++)
                {
					DataRow _row = _dt.NewRow();
					_dt.Rows.Add(_row);
					_row.BeginEdit();
                }

				for (int c = 0; c < _ColumnCount; c++)
				{
					DataColumn _col = _dt.Columns[c];
					// The type code is repeated in each data block, and the switch below uses this
					// copy.
					int _ColType = (int)br.ReadUInt32();
					_StringLength = ReadCount(br, 1);
					string _ColumnCaption = encoding.GetString(br.ReadBytes(_StringLength));
					_col.Caption = _ColumnCaption;

					int _MaxLength = br.ReadInt32();
					int _Precision = br.ReadInt32();
					int _Decimals = br.ReadInt32();

					// The writer's two ints are only kept on the column; they are not applied to
					// its type.
					_col.ExtendedProperties.Add("PRECISION", _Precision);
					_col.ExtendedProperties.Add("DECIMAL", _Decimals);

					// MaxLength is applied only to string columns.
					if (_ColType == 12)
						_col.MaxLength = _MaxLength;

					// Each column block must carry the same row count as the table header;
					// otherwise reading stops with an ApplicationException.
					int _RowCount2 = (int)br.ReadUInt32();
					if (_RowCount2 != _RowCount)
					{
                        throw new ApplicationException(TALSADEX.EPEI.EPEIC0000001);
					}
					switch (_ColType)
					{
						case 1:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadChar();
							}
							break;
						case 2:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadSByte();
							}
							break;
						case 3:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadInt16();
							}
							break;
						case 4:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadInt32();
							}
							break;
						case 5:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadInt64();
							}
							break;
						case 6:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadByte();
							}
							break;
						case 7:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadUInt16();
							}
							break;
						case 8:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadUInt32();
							}
							break;
						case 9:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadUInt64();
							}
							break;
						case 10:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadSingle();
							}
							break;
						case 11:
							for (int r = 0; r < _RowCount; r++)
							{
								_dt.Rows[r][c] = br.ReadDouble();
							}
							break;
						case 12:
							for (int r = 0; r < _RowCount; r++)
							{
								_StringLength = ReadCount(br, 1);
								_dt.Rows[r][c] = encoding.GetString(br.ReadBytes(_StringLength));
							}
							break;
						case 13:
							for (int r = 0; r < _RowCount; r++)
							{
								// The full 16-byte record is read even for null cells so the
								// stream stays aligned. Null cells keep their default value until
								// the flag pass.
								byte _null = br.ReadByte();
                                br.ReadByte();
                                byte _sign = br.ReadByte();
                                byte _scale = br.ReadByte();
								int _lo = br.ReadInt32();
								int _mid = br.ReadInt32();
								int _hi = br.ReadInt32();
								if (_null == 0)
								{
									// A sign byte of 1 gives a negative value; a scale above 28
									// makes the decimal constructor throw
									// ArgumentOutOfRangeException.
									decimal _value = new decimal(_lo, _mid, _hi, (_sign == 1), _scale);
									_dt.Rows[r][c] = _value;
								}
							}
							break;
						case 14:
							for (int r = 0; r < _RowCount; r++)
							{
								UInt64 _l = br.ReadUInt64();
								// A tick count past DateTime.MaxValue makes this constructor throw
								// ArgumentOutOfRangeException.
								DateTime _d = new DateTime((long)_l);
								_dt.Rows[r][c] = _d;
							}
							break;
						case 15:
							for (int r = 0; r < _RowCount; r++)
							{
								Int64 _l = br.ReadInt64();
								TimeSpan _d = new TimeSpan(_l);
								_dt.Rows[r][c] = _d;
							}
							break;
						case 16:
							for (int r = 0; r < _RowCount; r++)
							{
								// The byte-array length is checked like a string length, at one
								// byte per unit.
								int _l = ReadCount(br, 1);
								byte[] _d = br.ReadBytes(_l);
								_dt.Rows[r][c] = _d;
							}
							break;
                        case 20:
                            for (int r = 0; r < _RowCount; r++)
                            {
                                // Any nonzero byte becomes true.
                                _dt.Rows[r][c] = Convert.ToBoolean(br.ReadByte());
                            }
                            break;
					}

					// The null flags follow the values, matching the writer; a nonzero flag
					// overwrites the placeholder just read with DBNull.
					for (int r = 0; r < _RowCount; r++)
					{
						byte isnull = br.ReadByte();
						if (isnull != 0)
                            _dt.Rows[r][c] = DBNull.Value;
					}
				}

                // EndEdit commits each row, and the AcceptChanges that follows marks every loaded
                // row Unchanged so the result carries no pending inserts.
                for (int r = 0; r < _RowCount; r++)
                {
					_dt.Rows[r].EndEdit(); 
                }
				_dt.AcceptChanges();

				// Ordinals index the rebuilt columns. Setting PrimaryKey builds a unique
				// constraint over rows already loaded, so duplicate key values in the data throw
				// here. A count of 0 sets an empty key.
				int primary_key_count = ReadCount(br, 4);
				DataColumn[] columns = new DataColumn[primary_key_count];
				for (int c = 0; c < primary_key_count; c++)
				{
					int _ordinal = (int)br.ReadUInt32();
					columns[c] = _dt.Columns[_ordinal];
				}
				_dt.PrimaryKey = columns;
            }
		}

		/// <summary>
		/// Reads a 4-byte count and rejects any value that cannot fit in an int, then checks that
		/// count times bytesEach bytes remain. For example, a string length of 5000 with 100 bytes
		/// left throws EndOfStreamException before ReadBytes runs.
		/// </summary>
		private static int ReadCount(BinaryReader br, long bytesEach)
		{
			uint _value = br.ReadUInt32();
			if (_value > int.MaxValue)
				throw new EndOfStreamException();
			EnsureAvailable(br, _value, bytesEach);
			return (int)_value;
		}

		/// <summary>
		/// Only seekable streams are checked; other streams carry on and fail when the data runs
		/// out. Both factors are at most int.MaxValue here, so their product fits in a long.
		/// </summary>
		private static void EnsureAvailable(BinaryReader br, long count, long bytesEach)
		{
			Stream _stream = br.BaseStream;
			if (_stream.CanSeek && count * bytesEach > _stream.Length - _stream.Position)
				throw new EndOfStreamException();
		}
		#endregion
	}
}
