-- Stand-in for the PACS host's DicomWebDB (see README): the tables, columns, procedures and
-- functions the tools read or call, in their plainest working form.
create table Patient (PatientKey int identity(1,1) not null primary key, PatientName nvarchar(256), PatientID varchar(64),
    IssuerOfPatientID varchar(64), PatientBirthDate datetime, PatientSex varchar(16), Insertion datetime default (getdate()))
create table Study (StudyKey int identity(1,1) not null primary key, PatientKey int, StudyInstanceUID varchar(64),
    AccessionNumber varchar(64), StudyDate int, StudyTime datetime, StudyDescription nvarchar(64), InstitutionName nvarchar(64), ReferringPhysiciansName nvarchar(64),
    ImageCount int default (0), Flags int not null default (0), MigrationState int default (0))
create table Series (SeriesKey int identity(1,1) not null primary key, StudyKey int, SeriesInstanceUID varchar(64),
    Modality varchar(16), SeriesNumber int, SeriesTime int, TotalImageCount int default (0))
create table Image (SOPInstanceKey bigint identity(1,1) not null primary key, SeriesKey int, StudyKey int, PatientKey int,
    SOPInstanceUID varchar(64), ImageNumber int, FilePath varchar(256), Suffix varchar(16), FileSizeKB int, VolumeID int,
    ArchiveLocator bigint, DataSource varchar(64), QAKey int, MigrationState tinyint default (0), RoutingState tinyint default (0),
    FileName as (SOPInstanceUID))
create table StorageVolumes (VolumeID int identity(1,1) not null primary key, HostName varchar(64), ShareName varchar(256),
    LocalName varchar(256), Model varchar(16))
create table StorageVolumes3D (VolumeID int identity(1,1) not null primary key, HostName varchar(64), ShareName varchar(256),
    LocalName varchar(256))
create table Volume (VolumeKey int identity(1,1) not null primary key, VolumeID int, FileName varchar(256),
    Insertion datetime default (getdate()), Format int default (0), QAKey int)
create table VolSeries (VolumeKey int, StudyKey int, SeriesKey int, SeriesInstanceUID varchar(64))
create table VolImage (VolumeKey int, SOPInstanceKey bigint, SOPInstanceUID varchar(64))
create table ImageCompressionLevel (SOPInstanceKey bigint, CompressionLevel int)
create table ExStorageCommit (SOPInstanceKey bigint, State int)
create table RoutingObject (RoutingObjectKey int identity(1,1) not null primary key, RuleId int, SopInstanceKey bigint,
    SeriesKey int, FilePath varchar(256), DestAET varchar(32), DeleteJobKey int, Status int, RetriesLeft int,
    NextRetry datetime, Insertion datetime, Modified datetime)
create table Job (JobID int identity(1,1) not null primary key, Persistent int, Type varchar(8), Creator varchar(64),
    ProcessedObjectCount int, FailedObjectCount int, PendingObjectCount int, Message nvarchar(256), Insertion datetime,
    LastModified datetime, DeadLine datetime, Status char(1), UserId int, XML nvarchar(max))
create table PrefetchJob (JobID int, PatientName nvarchar(256), PatientID varchar(64), PatientBirthDate varchar(8),
    PatientSex varchar(16), StudyKey int, RetriesLeft int, NextRetry datetime, AppointmentDate datetime)
create table ObjectManipJob (JobID int, SOPInstanceKey bigint, RetriesLeft int, NextRetry datetime, QAKey int)
create table VolumeManipJob (JobID int, VolumeKey int, RetriesLeft int, NextRetry datetime, QAKey int)
create table ImageDeleteJob (DeleteJobKey int identity(1,1) not null primary key, Path nvarchar(512), Type int,
    RetriesLeft int, RemoveAfter datetime, Insertion datetime)
create table DicomWebConfig (Domain nvarchar(64), Name nvarchar(64), Value nvarchar(1024))
create table UserEntries (UserID int identity(1,1) not null primary key, Login varchar(64))
create table Department (DepartmentID int identity(1,1) not null primary key, Department nvarchar(64))
create table Meeting (MeetingKey int identity(1,1) not null primary key, BaseTagName nvarchar(256), BaseTagUserID int,
    StartDate datetime, Duration int, Recurrence nvarchar(256), RecurrenceEndDate datetime, Color int,
    MeetingGUID uniqueidentifier, Timestamp datetime default (getdate()))
create table Tag (TagKey int identity(1,1) not null primary key, TagName nvarchar(256), UserID int, MeetingKey int,
    TagGUID uniqueidentifier, Timestamp datetime default (getdate()))
create table TagAssignment (StudyKey int, TagKey int, Creator int, CreationDate datetime)
create table TagOffline (StudyInstanceUID varchar(64), TagKey int, Creator int, CreationDate datetime)
create table UserShare (KeyType char(1), [Key] int, Type char(1), ID int)
GO
create procedure ar_addRoutingObjectEx_Rule1 @SOPInstanceKey bigint, @FilePath varchar(256), @DelayMinutesDefault int,
    @NumberOfRetries int, @SeriesKey int, @SourceAET varchar(64), @DeleteJobKey int
as
insert into RoutingObject (RuleId, SopInstanceKey, SeriesKey, FilePath, DestAET, DeleteJobKey, Status, RetriesLeft, NextRetry, Insertion, Modified)
values (1, @SOPInstanceKey, @SeriesKey, @FilePath, null, @DeleteJobKey, 1, @NumberOfRetries,
    dateadd(minute, @DelayMinutesDefault, getdate()), getdate(), getdate())
GO
create procedure del_InsertImageDeleteJob @Path nvarchar(512), @Type int, @Retries int, @AutoJobRemoveTime int
as
insert into ImageDeleteJob (Path, Type, RetriesLeft, RemoveAfter, Insertion)
values (@Path, @Type, @Retries, dateadd(minute, @AutoJobRemoveTime, getdate()), getdate())
GO
create procedure st_updateMigrationStateFull @StudyKey int
as
update Study set MigrationState = (select min(MigrationState) from Image where StudyKey = @StudyKey) where StudyKey = @StudyKey
GO
create procedure del_deleteImage @SOPInstanceKey bigint
as
begin
    delete from ImageCompressionLevel where SOPInstanceKey = @SOPInstanceKey
    delete from Image where SOPInstanceKey = @SOPInstanceKey
end
GO
create function getnumwords (@s nvarchar(max)) returns int
as
begin
    return case when @s is null or ltrim(rtrim(@s)) = '' then 0
        else len(ltrim(rtrim(@s))) - len(replace(ltrim(rtrim(@s)), ' ', '')) + 1 end
end
GO
insert into DicomWebConfig (Domain, Name, Value) values ('StorageManager', 'UseIssuerOfPatientID', '0')
insert into DicomWebConfig (Domain, Name, Value) values ('RenderServer', 'Servers', 'localhost'), ('RenderServer', 'MobilePort', '6110')
