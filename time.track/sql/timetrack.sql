-- Schema of the time-and-attendance database that the alert service reads and writes.
-- Plain SQL that SQL Server and SQLite both take. Ids are varchar(36), flags bit (0/1), dates
-- datetime stored as 'yyyy-MM-dd HH:mm:ss'; durations are datetimes counted from 2001-01-01.

CREATE TABLE Accounts (Account_id varchar(36) NOT NULL PRIMARY KEY, state int NOT NULL, AccountType_id varchar(50) NOT NULL, ExpirationDate datetime NOT NULL, ModuleService bit NOT NULL);
CREATE TABLE AppsVersion (app varchar(50) NOT NULL, version varchar(50), hardwareId varchar(255) NOT NULL, ip varchar(50), date datetime);
CREATE TABLE Configuration (language varchar(5), automaticOutOnDayEnd bit NOT NULL, vacationsAlertsWhenMovements bit NOT NULL);
CREATE TABLE UsersRoles (idUser varchar(36) NOT NULL, idRole varchar(36) NOT NULL);
CREATE TABLE UsersFunctions (idUser varchar(36) NOT NULL, idFunction varchar(36) NOT NULL);
CREATE TABLE Devices (idDevices varchar(36) NOT NULL PRIMARY KEY, device varchar(255), location varchar(255));
CREATE TABLE Employees (idEmployees varchar(36) NOT NULL PRIMARY KEY, name varchar(255), companyEmail varchar(255), personalEmail varchar(255),
    companyMobilePhone varchar(50), personalMobilePhone varchar(50), personalHousePhone varchar(50), companyPhone varchar(50),
    fiscalNumber varchar(50), identityTicket varchar(50), identityTicketDate datetime, passportNumber varchar(50), address varchar(255),
    postalCode varchar(50), nib varchar(50), socialSecurity varchar(50), dateBirth varchar(255), joinDate varchar(255),
    humanResourcesArea varchar(255), proofOfLifeDate datetime);
CREATE TABLE EmployeesSuperiors (idEmployees varchar(36) NOT NULL, idEmployeesSuperior varchar(36) NOT NULL);
CREATE TABLE EmployeesFingerPrints (idEmployees varchar(36) NOT NULL, fingerPrint varchar(8000));
CREATE TABLE AlertType (idAlertType varchar(36) NOT NULL PRIMARY KEY, name varchar(255) NOT NULL);
CREATE TABLE EmployeesAlerts (idEmployeesAlerts varchar(36) NOT NULL PRIMARY KEY, idEmployees varchar(36) NOT NULL, idAlertType varchar(36) NOT NULL,
    properties varchar(255), executionHour datetime, lastProcess datetime, onlySendIfEmployeeHasFingerPrint bit NOT NULL DEFAULT 0,
    sendToEmployees bit NOT NULL DEFAULT 0, sendToEmployeesSMS bit NOT NULL DEFAULT 0, employeesSubjectTemplate varchar(8000), employeesBodyTemplate varchar(8000),
    sendToSuperior bit NOT NULL DEFAULT 0, sendToSuperiorSMS bit NOT NULL DEFAULT 0, superiorSubjectTemplate varchar(8000), superiorBodyTemplate varchar(8000),
    sendToSpecificEmail varchar(8000) NOT NULL DEFAULT '', sendToSpecificSMS varchar(8000) NOT NULL DEFAULT '', mergeEmailsIntoOne bit NOT NULL DEFAULT 0);
CREATE TABLE VisitorsAlerts (idVisitorsAlerts varchar(36) NOT NULL PRIMARY KEY, idVisitors varchar(36) NOT NULL, idAlertType varchar(36) NOT NULL,
    properties varchar(255), executionHour datetime, lastProcess datetime, sendToEmployees bit NOT NULL DEFAULT 0, sendToSuperior bit NOT NULL DEFAULT 0,
    employeesSubjectTemplate varchar(8000), employeesBodyTemplate varchar(8000), mergeEmailsIntoOne bit NOT NULL DEFAULT 0);
CREATE TABLE Visitors (idVisitors varchar(36) NOT NULL PRIMARY KEY, name varchar(255), email varchar(255), lastPayment datetime, annuity datetime,
    dateBirth datetime, monthlyPayment datetime);
CREATE TABLE VisitorsMoviments (idVisitors varchar(36) NOT NULL, date datetime NOT NULL);
CREATE TABLE AlertsEmail (idAlertsEmail varchar(36) NOT NULL PRIMARY KEY, idAlert varchar(36) NOT NULL, emails varchar(8000) NOT NULL, subject varchar(8000),
    body varchar(8000), attachPath varchar(8000), date datetime NOT NULL, sent bit NOT NULL DEFAULT 0);
CREATE TABLE AlertsSMS (idAlertsSMS varchar(36) NOT NULL PRIMARY KEY, idAlert varchar(36) NOT NULL, phone varchar(50) NOT NULL, body varchar(8000),
    date datetime NOT NULL, sent bit NOT NULL DEFAULT 0);
CREATE TABLE WorkResume (idEmployees varchar(36) NOT NULL, date datetime NOT NULL, idSchedule varchar(36), fault bit NOT NULL DEFAULT 0, late bit NOT NULL DEFAULT 0,
    lateTime datetime, weekSchedule bit NOT NULL DEFAULT 0, monthIsento bit NOT NULL DEFAULT 0, isOnAbsences bit NOT NULL DEFAULT 0,
    isOnVacancies bit NOT NULL DEFAULT 0, minWorkHours datetime, efectiveWorkHours datetime, extraHours datetime);
CREATE TABLE ExtraHours (idEmployees varchar(36) NOT NULL, date datetime NOT NULL, quantity float NOT NULL);
CREATE TABLE Reasons (idReason varchar(36) NOT NULL PRIMARY KEY, name varchar(255), alertsWhenMovements bit NOT NULL DEFAULT 0);
CREATE TABLE Absences (idAbsences varchar(36) NOT NULL PRIMARY KEY, idEmployees varchar(36) NOT NULL, idReason varchar(36) NOT NULL,
    startDate datetime NOT NULL, endDate datetime NOT NULL);
CREATE TABLE Vacations (idEmployees varchar(36) NOT NULL, startDate datetime NOT NULL, endDate datetime NOT NULL);
CREATE TABLE Holidays (date datetime NOT NULL, description varchar(255), halfDay bit NOT NULL DEFAULT 0);
CREATE TABLE Schedules (idSchedules varchar(36) NOT NULL PRIMARY KEY, startHour datetime, endHour datetime, hourToChangeDay datetime,
    startPreviousDay bit NOT NULL DEFAULT 0, isento bit NOT NULL DEFAULT 0, weekSchedule bit NOT NULL DEFAULT 0, minWeekWorkHours datetime);
CREATE TABLE EmployeesSchedules (idEmployees varchar(36) NOT NULL, idSchedules varchar(36) NOT NULL, startDate datetime NOT NULL);
CREATE TABLE Moviments (idMoviments varchar(36) NOT NULL PRIMARY KEY, idEmployees varchar(36) NOT NULL, date datetime NOT NULL,
    idMovimentsType varchar(36) NOT NULL, workCode varchar(50), idDevices varchar(36));
CREATE TABLE Contracts (idEmployees varchar(36) NOT NULL, startDate datetime NOT NULL, endDate datetime);
CREATE TABLE Skills (idEmployees varchar(36) NOT NULL, dateEnd datetime);
CREATE TABLE CareerFunctions (idEmployees varchar(36) NOT NULL, startDate datetime NOT NULL, endDate datetime);
CREATE TABLE AptitudeExams (idEmployees varchar(36) NOT NULL, expirationDate datetime);
CREATE TABLE OperationalSkills (idEmployees varchar(36) NOT NULL, dateEnd datetime);
CREATE TABLE EmployeesDocuments (idEmployees varchar(36) NOT NULL, idDocumentType varchar(36), expirationDate datetime);
CREATE TABLE EmployeesTimeZones (idEmployees varchar(36) NOT NULL, idDevices varchar(36) NOT NULL, startDate datetime NOT NULL, endDate datetime NOT NULL);
CREATE TABLE TaskManagementMovements (idEmployees varchar(36) NOT NULL, date datetime NOT NULL, approved bit NOT NULL DEFAULT 0);
CREATE TABLE ContingentValues (idEmployees varchar(36) NOT NULL, startDate datetime NOT NULL, endDate datetime NOT NULL, balanceDays float NOT NULL, balanceHours float NOT NULL);
