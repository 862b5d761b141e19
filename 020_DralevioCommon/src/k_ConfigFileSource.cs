using System;
using System.IO;
using System.Text;
using Dralevio.Common.FileSystem;
using Dralevio.Configuration;
using Dralevio.Configuration.ConfigFile;
using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Common
{
	//----------------------------------------------------------------------

	public class k_ConfigFileSource : k_ConfigurationSourceBase, IConfigFileSource
	{
		//------------------------------------------------------------------
		// On Launch no reader
		//------------------------------------------------------------------
		public k_ConfigFileSource()
			: this( new k_FileBackup(), new UTF8Encoding( true, false ) )
		{

		}

		//------------------------------------------------------------------
		// On Launch no reader. FullFileName is passed
		//------------------------------------------------------------------
		public k_ConfigFileSource( string as_FullFileName, int ai_Capacity )
			: this(	new k_FileBackup( as_FullFileName, ai_Capacity ),
					new UTF8Encoding( true, false ) )
		{

		}

		//------------------------------------------------------------------
		// On Launch no reader. FullFileName, Capacity and Encoding passed
		//------------------------------------------------------------------
		public k_ConfigFileSource( string as_FullFileName, int ai_Capacity, Encoding ak_Encoding )
			: this( new k_FileBackup( as_FullFileName, ai_Capacity ), ak_Encoding )
		{
		}

		//------------------------------------------------------------------
		// On Launch no reader. FullFileName, Capacity, Name and Encoding passed
		//------------------------------------------------------------------
		public k_ConfigFileSource( 	string	as_FullFileName, int ai_Capacity,
									string as_BackupSchemeName, Encoding ak_Encoding )
			: this(	new k_FileBackup( as_FullFileName, ai_Capacity, as_BackupSchemeName ),
					ak_Encoding )
		{
		}

		//------------------------------------------------------------------
		// Private
		//------------------------------------------------------------------
		private k_ConfigFileSource( k_FileBackup ak_BackupSource, Encoding ak_Encoding )
		{
			mk_BackupSource	= ak_BackupSource;
			Encoding		= ak_Encoding;

			if( !string.IsNullOrEmpty( mk_BackupSource.FullFileName ) )
			{
				RecreateReader();
				RecreateWriter();
			}
		}

		//------------------------------------------------------------------
		// Properties
		//------------------------------------------------------------------
		public	string		BackupNameScheme	{ get { return mk_BackupSource.BackupNameScheme;	} set { mk_BackupSource.BackupNameScheme = value; } }
		public	int			CurrentReadFileId	{ get { return mi_CurrentReadFileId;				}
					set
					{
						if( value < 0 || value > NumberOfBackups )
						{
							throw new ArgumentOutOfRangeException
							(	"value", "File ids start at 0 and in this case end at " +
								NumberOfBackups.ToString() + ", so there is no file with id " +
								value.ToString() + "."
							);
						}

						mi_CurrentReadFileId = value;

						RecreateReader();
					}
				}
		public	string		FullFileName		{ get { return mk_BackupSource.FullFileName;	}
					set
					{
						mk_BackupSource.FullFileName	= value;

						RecreateReader();
						RecreateWriter();
					}
				}
		public	int			NumberOfBackups		{ get { return mk_BackupSource.Capacity;	} set { mk_BackupSource.Capacity = value; } }

		//------------------------------------------------------------------
		// Copies a backup to the actual config. The backup is deleted
		//------------------------------------------------------------------
		public void CopyBackupToCurrent( int ai_BackupId )
		{
			mk_BackupSource.Restore( ai_BackupId );
		}

		/// <summary>
		/// Allows to specify the character <see cref="Encoding"/> that will be used
		/// to interpret the document bytes for all internally constructed
		/// <see cref="TextReader"/> or <see cref="TextWriter"/>.
		/// Default encoding is UTF-8 and equal to <see cref="Encoding.UTF8"/>.
		/// </summary>
		public	Encoding		Encoding { get; set; }

		//------------------------------------------------------------------
		// Reads content of a backup file
		//------------------------------------------------------------------
		public byte[] ReadFile() { return ReadFile( 0 ); }
		public byte[] ReadFile( int ai_Id ) { return mk_BackupSource.Read( ai_Id ); }
		public Stream OpenRead( int ai_Id ) { return mk_BackupSource.OpenRead(ai_Id); }

		/// <summary>
		/// Opens a <see cref="TextReader"/> over a backup file.
		/// The character vencoding is determined by the
		/// <see cref="Encoding"/> property. The stream is opened using
		/// the <see cref="OpenRead"/> method.
		/// </summary>
		/// <param name="ai_Id">BackupId. Usually the value of
		/// <see cref="CurrentReadFileId"/></param>
		/// <returns>Text reader.</returns>
		public TextReader OpenTextReader(int ai_Id)
		{
			var stream = OpenRead(ai_Id);
			return Encoding is null
				? new StreamReader(stream, detectEncodingFromByteOrderMarks: true)
				: new StreamReader(stream, Encoding);
		}

		/// <summary>
		/// Renames all backups, but keeps the current configuration.
		/// </summary>
		/// <param name="as_NewBackupNameScheme">New naming scheme.</param>
		/// <see cref="k_FileBackup.BackupNameScheme"/>
		public void RenameBackups( string as_NewBackupNameScheme )
		{
			mk_BackupSource.RenameBackups( as_NewBackupNameScheme );
		}

		/// <summary>
		/// Renames a file.
		/// </summary>
		/// <param name="as_NewFullFileName">Absolute path with name of a new file</param>
		public void RenameFile( string as_NewFullFileName )
		{
			mk_BackupSource.RenameFile( as_NewFullFileName );

			RecreateReader();
			RecreateWriter();
		}

	//------------------------------------------------------------------
	// Performs an immediate backup
	//------------------------------------------------------------------
		public void CreateBackup() { mk_BackupSource.Backup(); }

		/// <summary>
		/// Creates a file and returns its stream for writing.
		/// </summary>
		/// <returns>A new file stream.</returns>
		public Stream CreateWrite() { return mk_BackupSource.OpenWrite(); }

		/// <summary>
		/// Creates a file and returns <see cref="TextWriter"/>. The character encoding is determined
		/// by the <see cref="Encoding"/> property. If the property <see cref="Encoding"/>
		/// is null the new will write character data in UTF-8.
		/// The file is created by calling <see cref="CreateWrite"/>
		/// </summary>
		/// <returns>A new text writer.</returns>
		public TextWriter CreateTextWriter()
		{
			var stream = CreateWrite();
			return Encoding is null ? new StreamWriter(stream) : new StreamWriter(stream, Encoding);
		}

		//------------------------------------------------------------------
		// Writes a new content in all files
		//------------------------------------------------------------------
		public void WriteNewFile( Byte[] ak_Bytes )
		{
			mk_BackupSource.Write( ak_Bytes );
			mk_BackupSource.Write( ak_Bytes );
		}

		//------------------------------------------------------------------
		// Writes a new content in all files
		//------------------------------------------------------------------
		public void WriteNew( Stream source )
		{
			long ll_Start = source.Position;
			mk_BackupSource.Write( source );
			source.Position = ll_Start;
			mk_BackupSource.Write( source );
		}

		//------------------------------------------------------------------
		// HOF
		//------------------------------------------------------------------
		public override void PostWrite()
		{
			base.PostWrite();

			//-------------------------

			using (var stream = new FileStream(GetTempFileName(),
				FileMode.Open, FileAccess.Read))
			{
				mk_BackupSource.Write(stream);
			}
			File.Delete(GetTempFileName());
		}

		//------------------------------------------------------------------
		// Gets name of a temp file. (name is name of a file + .temp)
		//------------------------------------------------------------------
		private string GetTempFileName()
		{
			return mk_BackupSource.FullFileName + ".temp";
		}

		//------------------------------------------------------------------
		// Fields
		//------------------------------------------------------------------
		private readonly	k_FileBackup					mk_BackupSource;
		private				k_XmlElementReader	mk_Reader;
		private				int								mi_CurrentReadFileId;

		//------------------------------------------------------------------
		// Creates a reader to read from a backup file.
		//------------------------------------------------------------------
		private void RecreateReader()
		{
			if( mk_Reader != null ) { RemoveReader(mk_Reader);	}

			mk_Reader = new k_XmlElementReader(@"file://" + mk_BackupSource.GetFileName(CurrentReadFileId));
			AddReader(mk_Reader, true, 1);
		}

		//------------------------------------------------------------------
		// Creates a writer that will write a .temp file.
		//------------------------------------------------------------------
		private void RecreateWriter() {	SetWriter( new k_XmlElementWriter( GetTempFileName() ) ); }
	}
}
