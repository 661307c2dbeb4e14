-- Schema of the database stores (MariaDB): the tables and the stored procedures that
-- Valdero.Persistence.AdoApplicationStore and Valdero.Security.AdoCredentialStore call.
-- Load it into an empty database, for example:
--   mariadb -h 127.0.0.1 -P 3306 -u root -e "CREATE DATABASE valdero"
--   mariadb -h 127.0.0.1 -P 3306 -u root valdero < Valdero/db/valdero.sql
-- Loading it again keeps the rows and replaces the procedures.
--
-- The procedures' parameters have the names the stores pass (the provider matches them by
-- name) and are often the names of columns too, so inside a procedure every column is
-- qualified by its table's alias. A null parameter leaves a column as it is in the updates
-- and filters nothing in the queries. Readers read the result columns by position. Write
-- procedures whose caller reads a count end with SELECT ROW_COUNT(). Enum columns hold the
-- values of the C# enums (WorkUnitState, ApplicationState, ResubmitMode, Priority,
-- FileDataType, FileDataAttributes).

CREATE TABLE IF NOT EXISTS Application (
    ApplicationId VARCHAR(64) NOT NULL PRIMARY KEY,
    DisplayName VARCHAR(255) NOT NULL,
    UseFileTransfer BOOLEAN NOT NULL,
    UserCredential LONGBLOB NULL,
    UserCredentialLength BIGINT NOT NULL DEFAULT 0,
    CreatedDateTime DATETIME NOT NULL,
    FinishedDateTime DATETIME NULL,
    State SMALLINT NOT NULL,
    StorageServerUri VARCHAR(1024) NULL,
    ManagerUri VARCHAR(1024) NULL,
    ManagerServiceName VARCHAR(255) NULL,
    Metadata LONGBLOB NULL
) ENGINE = InnoDB;

CREATE TABLE IF NOT EXISTS WorkUnit (
    Id VARCHAR(64) NOT NULL PRIMARY KEY,
    ApplicationId VARCHAR(64) NOT NULL,
    Name VARCHAR(255) NOT NULL,
    State SMALLINT NOT NULL,
    ReservationId VARCHAR(64) NULL,
    NodeId VARCHAR(255) NULL,
    ResubmitMode SMALLINT NOT NULL,
    SubmissionTime DATETIME NOT NULL,
    QueuedTime DATETIME NULL,
    ScheduleTime DATETIME NULL,
    CompletionTime DATETIME NULL,
    Preemptable BOOLEAN NOT NULL,
    MaximumExecutionTime BIGINT NOT NULL,
    Priority SMALLINT NOT NULL,
    Instance LONGBLOB NOT NULL,
    InstanceSize BIGINT NOT NULL,
    INDEX WorkUnitApplication (ApplicationId),
    INDEX WorkUnitState (State),
    INDEX WorkUnitNode (NodeId),
    CONSTRAINT WorkUnitOfApplication FOREIGN KEY (ApplicationId) REFERENCES Application (ApplicationId)
) ENGINE = InnoDB;

-- The files of an owner: an application (shared files) or a work unit (input and output files).
CREATE TABLE IF NOT EXISTS FileData (
    OwnerId VARCHAR(64) NOT NULL,
    FileName VARCHAR(512) NOT NULL,
    FileType SMALLINT NOT NULL,
    ServerUri VARCHAR(1024) NULL,
    Attributes SMALLINT NOT NULL,
    Ready BOOLEAN NOT NULL,
    StorageBucketId VARCHAR(255) NULL,
    VirtualPath VARCHAR(1024) NULL,
    PRIMARY KEY (OwnerId, FileType, FileName)
) ENGINE = InnoDB;

CREATE TABLE IF NOT EXISTS DynamicNodeInfo (
    NodeId VARCHAR(255) NOT NULL PRIMARY KEY,
    Name VARCHAR(255) NULL,
    DoneWorkUnits INT NOT NULL,
    FailedWorkUnits INT NOT NULL,
    QueuedWorkUnits INT NOT NULL,
    ActiveWorkUnits INT NOT NULL,
    Quarantine BOOLEAN NOT NULL
) ENGINE = InnoDB;

CREATE TABLE IF NOT EXISTS Credential (
    UserName VARCHAR(255) NOT NULL PRIMARY KEY,
    Password VARCHAR(255) NULL,
    FullName VARCHAR(255) NULL,
    Description VARCHAR(1024) NULL
) ENGINE = InnoDB;

-- GROUP is a reserved word.
CREATE TABLE IF NOT EXISTS UserGroup (
    GroupName VARCHAR(255) NOT NULL PRIMARY KEY
) ENGINE = InnoDB;

CREATE TABLE IF NOT EXISTS GroupCredential (
    GroupName VARCHAR(255) NOT NULL,
    UserName VARCHAR(255) NOT NULL,
    PRIMARY KEY (GroupName, UserName),
    CONSTRAINT GroupCredentialGroup FOREIGN KEY (GroupName) REFERENCES UserGroup (GroupName),
    CONSTRAINT GroupCredentialUser FOREIGN KEY (UserName) REFERENCES Credential (UserName)
) ENGINE = InnoDB;

CREATE TABLE IF NOT EXISTS GroupPermission (
    GroupName VARCHAR(255) NOT NULL,
    PermissionName VARCHAR(255) NOT NULL,
    PRIMARY KEY (GroupName, PermissionName),
    CONSTRAINT GroupPermissionGroup FOREIGN KEY (GroupName) REFERENCES UserGroup (GroupName)
) ENGINE = InnoDB;

DELIMITER //

-- ---------------------------------------------------------------- AdoApplicationStore

-- Empties the application store, as InMemoryApplicationStore.Clean does.
DROP PROCEDURE IF EXISTS CleanAppStore //
CREATE PROCEDURE CleanAppStore()
BEGIN
    DELETE FROM FileData;
    DELETE FROM WorkUnit;
    DELETE FROM Application;
    DELETE FROM DynamicNodeInfo;
END //

DROP PROCEDURE IF EXISTS CreateApplication //
CREATE PROCEDURE CreateApplication(IN ApplicationId VARCHAR(64), IN DisplayName VARCHAR(255),
    IN UseFileTransfer BOOLEAN, IN CreatedDateTime DATETIME, IN FinishedDateTime DATETIME,
    IN State SMALLINT, IN UserCredential LONGBLOB, IN UserCredentialLength BIGINT,
    IN StorageServerUri VARCHAR(1024), IN ManagerUri VARCHAR(1024),
    IN ManagerServiceName VARCHAR(255), IN Metadata LONGBLOB)
BEGIN
    INSERT INTO Application (ApplicationId, DisplayName, UseFileTransfer, UserCredential,
        UserCredentialLength, CreatedDateTime, FinishedDateTime, State, StorageServerUri,
        ManagerUri, ManagerServiceName, Metadata)
    VALUES (ApplicationId, DisplayName, UseFileTransfer, UserCredential,
        COALESCE(UserCredentialLength, 0), CreatedDateTime, FinishedDateTime, State,
        StorageServerUri, ManagerUri, ManagerServiceName, Metadata);
    SELECT ROW_COUNT();
END //

-- Removes the application with its work units, their files and its shared files.
DROP PROCEDURE IF EXISTS RemoveApplication //
CREATE PROCEDURE RemoveApplication(IN ApplicationID VARCHAR(64))
BEGIN
    DELETE f FROM FileData f JOIN WorkUnit w ON f.OwnerId = w.Id
        WHERE w.ApplicationId = ApplicationID;
    DELETE f FROM FileData f WHERE f.OwnerId = ApplicationID;
    DELETE w FROM WorkUnit w WHERE w.ApplicationId = ApplicationID;
    DELETE a FROM Application a WHERE a.ApplicationId = ApplicationID;
    SELECT ROW_COUNT();
END //

-- A null id gives every application.
DROP PROCEDURE IF EXISTS GetApplication //
CREATE PROCEDURE GetApplication(IN ApplicationID VARCHAR(64))
BEGIN
    SELECT a.ApplicationId, a.DisplayName, a.UseFileTransfer, a.UserCredential,
        a.CreatedDateTime, a.FinishedDateTime, a.State, a.UserCredentialLength,
        a.StorageServerUri, a.ManagerUri, a.ManagerServiceName, a.Metadata
    FROM Application a
    WHERE ApplicationID IS NULL OR a.ApplicationId = ApplicationID;
END //

DROP PROCEDURE IF EXISTS CountApplications //
CREATE PROCEDURE CountApplications(IN ApplicationID VARCHAR(64))
BEGIN
    SELECT COUNT(*) FROM Application a WHERE a.ApplicationId = ApplicationID;
END //

-- The nodes that the application's work units went to.
DROP PROCEDURE IF EXISTS GetApplicationNodes //
CREATE PROCEDURE GetApplicationNodes(IN ApplicationId VARCHAR(64))
BEGIN
    SELECT DISTINCT w.NodeId FROM WorkUnit w
    WHERE w.ApplicationId = ApplicationId AND w.NodeId IS NOT NULL AND w.NodeId <> '';
END //

DROP PROCEDURE IF EXISTS GetApplicationState //
CREATE PROCEDURE GetApplicationState(IN ApplicationID VARCHAR(64))
BEGIN
    SELECT a.State FROM Application a WHERE a.ApplicationId = ApplicationID;
END //

DROP PROCEDURE IF EXISTS UpdateApplication //
CREATE PROCEDURE UpdateApplication(IN ApplicationID VARCHAR(64), IN FinishedDateTime DATETIME,
    IN State SMALLINT)
BEGIN
    UPDATE Application a
    SET a.FinishedDateTime = COALESCE(FinishedDateTime, a.FinishedDateTime),
        a.State = COALESCE(State, a.State)
    WHERE a.ApplicationId = ApplicationID;
    SELECT ROW_COUNT();
END //

DROP PROCEDURE IF EXISTS AddWorkUnit //
CREATE PROCEDURE AddWorkUnit(IN Id VARCHAR(64), IN ApplicationId VARCHAR(64), IN Name VARCHAR(255),
    IN State SMALLINT, IN ReservationId VARCHAR(64), IN NodeId VARCHAR(255),
    IN ResubmitMode SMALLINT, IN SubmissionTime DATETIME, IN QueuedTime DATETIME,
    IN ScheduleTime DATETIME, IN CompletionTime DATETIME, IN Preemptable BOOLEAN,
    IN MaximumExecutionTime BIGINT, IN Priority SMALLINT, IN Instance LONGBLOB,
    IN InstanceSize BIGINT)
BEGIN
    INSERT INTO WorkUnit (Id, ApplicationId, Name, State, ReservationId, NodeId, ResubmitMode,
        SubmissionTime, QueuedTime, ScheduleTime, CompletionTime, Preemptable,
        MaximumExecutionTime, Priority, Instance, InstanceSize)
    VALUES (Id, ApplicationId, Name, State, ReservationId, NodeId, ResubmitMode,
        SubmissionTime, QueuedTime, ScheduleTime, CompletionTime, Preemptable,
        MaximumExecutionTime, Priority, Instance, InstanceSize);
    SELECT ROW_COUNT();
END //

-- A null value keeps the column. NodeId: null keeps the node, an empty string clears it (a
-- whole unit's update sends its node that way, so a unit taken off a node leaves it).
DROP PROCEDURE IF EXISTS UpdateWorkUnit //
CREATE PROCEDURE UpdateWorkUnit(IN WorkUnitId VARCHAR(64), IN Name VARCHAR(255), IN State SMALLINT,
    IN ReservationId VARCHAR(64), IN NodeId VARCHAR(255), IN ResubmitMode SMALLINT,
    IN SubmissionTime DATETIME, IN QueuedTime DATETIME, IN ScheduleTime DATETIME,
    IN CompletionTime DATETIME, IN Instance LONGBLOB, IN InstanceSize BIGINT)
BEGIN
    UPDATE WorkUnit w
    SET w.Name = COALESCE(Name, w.Name),
        w.State = COALESCE(State, w.State),
        w.ReservationId = COALESCE(ReservationId, w.ReservationId),
        w.NodeId = CASE WHEN NodeId IS NULL THEN w.NodeId ELSE NULLIF(NodeId, '') END,
        w.ResubmitMode = COALESCE(ResubmitMode, w.ResubmitMode),
        w.SubmissionTime = COALESCE(SubmissionTime, w.SubmissionTime),
        w.QueuedTime = COALESCE(QueuedTime, w.QueuedTime),
        w.ScheduleTime = COALESCE(ScheduleTime, w.ScheduleTime),
        w.CompletionTime = COALESCE(CompletionTime, w.CompletionTime),
        w.Instance = COALESCE(Instance, w.Instance),
        w.InstanceSize = COALESCE(InstanceSize, w.InstanceSize)
    WHERE w.Id = WorkUnitId;
    SELECT ROW_COUNT();
END //

-- The 16 columns every work unit reader reads, in their order.
DROP PROCEDURE IF EXISTS GetWorkUnits //
CREATE PROCEDURE GetWorkUnits(IN ApplicationId VARCHAR(64), IN Id VARCHAR(64),
    IN WorkUnitState SMALLINT, IN NodeId VARCHAR(255))
BEGIN
    SELECT w.Id, w.ApplicationId, w.State, w.ReservationId, w.NodeId, w.ResubmitMode,
        w.SubmissionTime, w.QueuedTime, w.ScheduleTime, w.CompletionTime, w.Name,
        w.Preemptable, w.MaximumExecutionTime, w.Priority, w.Instance, w.InstanceSize
    FROM WorkUnit w
    WHERE (ApplicationId IS NULL OR w.ApplicationId = ApplicationId)
        AND (Id IS NULL OR w.Id = Id)
        AND (WorkUnitState IS NULL OR w.State = WorkUnitState)
        AND (NodeId IS NULL OR w.NodeId = NodeId);
END //

-- 5 is WorkUnitState.Queued.
DROP PROCEDURE IF EXISTS GetQueuedWorkUnits //
CREATE PROCEDURE GetQueuedWorkUnits()
BEGIN
    SELECT w.Id, w.ApplicationId, w.State, w.ReservationId, w.NodeId, w.ResubmitMode,
        w.SubmissionTime, w.QueuedTime, w.ScheduleTime, w.CompletionTime, w.Name,
        w.Preemptable, w.MaximumExecutionTime, w.Priority, w.Instance, w.InstanceSize
    FROM WorkUnit w
    WHERE w.State = 5;
END //

DROP PROCEDURE IF EXISTS GetWorkUnitState //
CREATE PROCEDURE GetWorkUnitState(IN Id VARCHAR(64))
BEGIN
    SELECT w.State FROM WorkUnit w WHERE w.Id = Id;
END //

DROP PROCEDURE IF EXISTS GetWorkUnitStates //
CREATE PROCEDURE GetWorkUnitStates(IN ApplicationId VARCHAR(64))
BEGIN
    SELECT w.Id, w.State FROM WorkUnit w WHERE w.ApplicationId = ApplicationId;
END //

DROP PROCEDURE IF EXISTS WorkUnitHasFiles //
CREATE PROCEDURE WorkUnitHasFiles(IN WorkUnitId VARCHAR(64), IN FileType SMALLINT)
BEGIN
    SELECT COUNT(*) FROM FileData f
    WHERE f.OwnerId = WorkUnitId AND (FileType IS NULL OR f.FileType = FileType);
END //

DROP PROCEDURE IF EXISTS AddFile //
CREATE PROCEDURE AddFile(IN FileName VARCHAR(512), IN FileType SMALLINT, IN OwnerId VARCHAR(64),
    IN DefaultServerUri VARCHAR(1024), IN Attributes SMALLINT, IN Ready BOOLEAN,
    IN StorageBucketId VARCHAR(255), IN VirtualPath VARCHAR(1024))
BEGIN
    INSERT INTO FileData (OwnerId, FileName, FileType, ServerUri, Attributes, Ready,
        StorageBucketId, VirtualPath)
    VALUES (OwnerId, FileName, FileType, DefaultServerUri, Attributes, Ready,
        StorageBucketId, VirtualPath);
    SELECT ROW_COUNT();
END //

DROP PROCEDURE IF EXISTS UpdateFile //
CREATE PROCEDURE UpdateFile(IN OwnerId VARCHAR(64), IN FileName VARCHAR(512), IN FileType SMALLINT,
    IN ServerUri VARCHAR(1024), IN Ready BOOLEAN, IN StorageBucketId VARCHAR(255),
    IN VirtualPath VARCHAR(1024))
BEGIN
    UPDATE FileData f
    SET f.ServerUri = COALESCE(ServerUri, f.ServerUri),
        f.Ready = COALESCE(Ready, f.Ready),
        f.StorageBucketId = COALESCE(StorageBucketId, f.StorageBucketId),
        f.VirtualPath = COALESCE(VirtualPath, f.VirtualPath)
    WHERE f.OwnerId = OwnerId AND f.FileName = FileName AND f.FileType = FileType;
    SELECT ROW_COUNT();
END //

DROP PROCEDURE IF EXISTS GetFiles //
CREATE PROCEDURE GetFiles(IN OwnerId VARCHAR(64), IN FileType SMALLINT, IN Ready BOOLEAN,
    IN Attributes SMALLINT)
BEGIN
    SELECT f.FileName, f.FileType, f.OwnerId, f.ServerUri, f.Attributes, f.Ready,
        f.StorageBucketId, f.VirtualPath
    FROM FileData f
    WHERE f.OwnerId = OwnerId
        AND (FileType IS NULL OR f.FileType = FileType)
        AND (Ready IS NULL OR f.Ready = Ready)
        AND (Attributes IS NULL OR f.Attributes = Attributes);
END //

DROP PROCEDURE IF EXISTS CountFiles //
CREATE PROCEDURE CountFiles(IN OwnerId VARCHAR(64), IN FileType SMALLINT)
BEGIN
    SELECT COUNT(*) FROM FileData f
    WHERE f.OwnerId = OwnerId AND (FileType IS NULL OR f.FileType = FileType);
END //

DROP PROCEDURE IF EXISTS AddDynamicNodeInfo //
CREATE PROCEDURE AddDynamicNodeInfo(IN NodeId VARCHAR(255), IN Name VARCHAR(255),
    IN DoneWorkUnits INT, IN FailedWorkUnits INT, IN QueuedWorkUnits INT,
    IN ActiveWorkUnits INT, IN Quarantine BOOLEAN)
BEGIN
    INSERT INTO DynamicNodeInfo (NodeId, Name, DoneWorkUnits, FailedWorkUnits, QueuedWorkUnits,
        ActiveWorkUnits, Quarantine)
    VALUES (NodeId, Name, DoneWorkUnits, FailedWorkUnits, QueuedWorkUnits, ActiveWorkUnits,
        Quarantine);
    SELECT ROW_COUNT();
END //

DROP PROCEDURE IF EXISTS UpdateDynamicNodeInfo //
CREATE PROCEDURE UpdateDynamicNodeInfo(IN NodeId VARCHAR(255), IN Name VARCHAR(255),
    IN DoneWorkUnits INT, IN FailedWorkUnits INT, IN QueuedWorkUnits INT,
    IN ActiveWorkUnits INT, IN Quarantine BOOLEAN)
BEGIN
    UPDATE DynamicNodeInfo d
    SET d.Name = Name, d.DoneWorkUnits = DoneWorkUnits, d.FailedWorkUnits = FailedWorkUnits,
        d.QueuedWorkUnits = QueuedWorkUnits, d.ActiveWorkUnits = ActiveWorkUnits,
        d.Quarantine = Quarantine
    WHERE d.NodeId = NodeId;
    SELECT ROW_COUNT();
END //

-- The reader reads the name as a string: a node without a name gives an empty one.
DROP PROCEDURE IF EXISTS GetDynamicNodeInfo //
CREATE PROCEDURE GetDynamicNodeInfo(IN NodeId VARCHAR(255))
BEGIN
    SELECT COALESCE(d.Name, ''), d.DoneWorkUnits, d.FailedWorkUnits, d.QueuedWorkUnits,
        d.ActiveWorkUnits, d.Quarantine
    FROM DynamicNodeInfo d WHERE d.NodeId = NodeId;
END //

-- ---------------------------------------------------------------- AdoCredentialStore

DROP PROCEDURE IF EXISTS AddCredential //
CREATE PROCEDURE AddCredential(IN UserName VARCHAR(255), IN Password VARCHAR(255),
    IN FullName VARCHAR(255), IN Description VARCHAR(1024))
BEGIN
    INSERT INTO Credential (UserName, Password, FullName, Description)
    VALUES (UserName, Password, FullName, Description);
END //

DROP PROCEDURE IF EXISTS UpdateCredential //
CREATE PROCEDURE UpdateCredential(IN UserName VARCHAR(255), IN Password VARCHAR(255),
    IN FullName VARCHAR(255), IN Description VARCHAR(1024))
BEGIN
    UPDATE Credential c
    SET c.Password = Password, c.FullName = FullName, c.Description = Description
    WHERE c.UserName = UserName;
END //

-- Removes the user with its group memberships.
DROP PROCEDURE IF EXISTS RemoveCredential //
CREATE PROCEDURE RemoveCredential(IN UserName VARCHAR(255))
BEGIN
    DELETE g FROM GroupCredential g WHERE g.UserName = UserName;
    DELETE c FROM Credential c WHERE c.UserName = UserName;
END //

DROP PROCEDURE IF EXISTS CountCredentials //
CREATE PROCEDURE CountCredentials(IN UserName VARCHAR(255))
BEGIN
    SELECT COUNT(*) FROM Credential c WHERE c.UserName = UserName;
END //

-- One row a membership (a user without groups gives one row with a null group); a null
-- user name gives every user.
DROP PROCEDURE IF EXISTS GetCredentialsWithGroups //
CREATE PROCEDURE GetCredentialsWithGroups(IN UserName VARCHAR(255))
BEGIN
    SELECT c.UserName, c.Password, c.FullName, c.Description, g.GroupName
    FROM Credential c LEFT JOIN GroupCredential g ON g.UserName = c.UserName
    WHERE UserName IS NULL OR c.UserName = UserName
    ORDER BY c.UserName, g.GroupName;
END //

-- The users of the group, each with all its groups.
DROP PROCEDURE IF EXISTS GetCredentialsWithGroupsByGroupName //
CREATE PROCEDURE GetCredentialsWithGroupsByGroupName(IN GroupName VARCHAR(255))
BEGIN
    SELECT c.UserName, c.Password, c.FullName, c.Description, g.GroupName
    FROM Credential c JOIN GroupCredential g ON g.UserName = c.UserName
    WHERE c.UserName IN (SELECT m.UserName FROM GroupCredential m WHERE m.GroupName = GroupName)
    ORDER BY c.UserName, g.GroupName;
END //

DROP PROCEDURE IF EXISTS AddGroupCredential //
CREATE PROCEDURE AddGroupCredential(IN GroupName VARCHAR(255), IN UserName VARCHAR(255))
BEGIN
    INSERT INTO GroupCredential (GroupName, UserName) VALUES (GroupName, UserName);
END //

-- A null group removes the user from every group.
DROP PROCEDURE IF EXISTS RemoveGroupCredential //
CREATE PROCEDURE RemoveGroupCredential(IN GroupName VARCHAR(255), IN UserName VARCHAR(255))
BEGIN
    DELETE g FROM GroupCredential g
    WHERE g.UserName = UserName AND (GroupName IS NULL OR g.GroupName = GroupName);
END //

DROP PROCEDURE IF EXISTS AddGroup //
CREATE PROCEDURE AddGroup(IN GroupName VARCHAR(255))
BEGIN
    INSERT INTO UserGroup (GroupName) VALUES (GroupName);
END //

-- Removes the group with its permissions and memberships.
DROP PROCEDURE IF EXISTS RemoveGroup //
CREATE PROCEDURE RemoveGroup(IN GroupName VARCHAR(255))
BEGIN
    DELETE p FROM GroupPermission p WHERE p.GroupName = GroupName;
    DELETE m FROM GroupCredential m WHERE m.GroupName = GroupName;
    DELETE g FROM UserGroup g WHERE g.GroupName = GroupName;
END //

DROP PROCEDURE IF EXISTS CountGroups //
CREATE PROCEDURE CountGroups(IN GroupName VARCHAR(255))
BEGIN
    SELECT COUNT(*) FROM UserGroup g WHERE g.GroupName = GroupName;
END //

DROP PROCEDURE IF EXISTS AddGroupPermission //
CREATE PROCEDURE AddGroupPermission(IN GroupName VARCHAR(255), IN PermissionName VARCHAR(255))
BEGIN
    INSERT INTO GroupPermission (GroupName, PermissionName) VALUES (GroupName, PermissionName);
END //

DROP PROCEDURE IF EXISTS RemoveGroupPermission //
CREATE PROCEDURE RemoveGroupPermission(IN GroupName VARCHAR(255), IN PermissionName VARCHAR(255))
BEGIN
    DELETE p FROM GroupPermission p
    WHERE p.GroupName = GroupName AND p.PermissionName = PermissionName;
END //

-- The groups (of the user, or all for a null user) with their permissions, one row a
-- permission (a group without any gives one row with a null permission), ordered by group.
DROP PROCEDURE IF EXISTS GetGroupsAndPermissions //
CREATE PROCEDURE GetGroupsAndPermissions(IN UserName VARCHAR(255))
BEGIN
    SELECT g.GroupName, p.PermissionName
    FROM UserGroup g LEFT JOIN GroupPermission p ON p.GroupName = g.GroupName
    WHERE UserName IS NULL
        OR g.GroupName IN (SELECT m.GroupName FROM GroupCredential m WHERE m.UserName = UserName)
    ORDER BY g.GroupName, p.PermissionName;
END //

DROP PROCEDURE IF EXISTS GetPermissions //
CREATE PROCEDURE GetPermissions(IN GroupName VARCHAR(255))
BEGIN
    SELECT p.PermissionName FROM GroupPermission p WHERE p.GroupName = GroupName
    ORDER BY p.PermissionName;
END //

DELIMITER ;
