-- Stand-in for the PACS host's DicomWebArchive (see README): archive folders and file mappings.
create table JBRaidDir (RaidDirID int identity(1,1) not null primary key, RaidUNCPath varchar(256))
create table JBFileMappings (FileMappingID bigint identity(1,1) not null primary key, RaidDirID int, FileName varchar(256),
    FileSizeInByte bigint, Checksum bigint)
