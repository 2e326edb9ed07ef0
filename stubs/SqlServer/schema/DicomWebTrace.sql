-- Stand-in for the PACS host's DicomWebTrace (see README): audit-trail events and their formats.
create table EventDescription (EventTypeID int not null, Description nvarchar(256), ContentFormat nvarchar(1024), Version smallint not null)
create table Event (ID bigint identity(1,1) not null, EventTypeID int, Content nvarchar(max), Version smallint, TimeStamp datetime default (getdate()))
