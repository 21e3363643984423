-- VelviRa database schema for Microsoft SQL Server (T-SQL). Every table, column, stored procedure
-- and function that the code names. Batches are separated by GO lines.

-- ===== Results site: courses, exams and results =====

-- ===== Users and administration =====

-- ===== Hospital tables and functions (CGenFunctions) =====

-- ===== User rights, students and SMS (UserMaster, CGenFunctions.SendSMSforHR) =====

-- Students who sign in with their admission number (sp_STD_Select).
CREATE TABLE STD_MASTER (
    ADMNO VARCHAR(30) PRIMARY KEY, PASSWORD VARCHAR(50) NOT NULL, STD_NAME VARCHAR(100)
)
GO
-- Pages, the pages each role may open, and the roles given to each employee.
CREATE TABLE Menu_Links (
    PAGE_LEFT_ID INT PRIMARY KEY, PAGE_URL VARCHAR(200)
)
GO
CREATE TABLE USER_RIGHTS (
    RoleID INT NOT NULL, PageLeftID INT NOT NULL
)
GO
CREATE TABLE RoleDetail (
    RoleID INT NOT NULL, EmplCode INT NOT NULL, AssignBy VARCHAR(50), Remark VARCHAR(200), Status INT
)
GO
-- HR messages sent through the SMS gateway; SMS_STATUS holds the gateway's reply.
CREATE TABLE SMS_MASTER (
    SMS_ID INT PRIMARY KEY, SMS_CONTENT VARCHAR(1000), SMS_HEADER VARCHAR(100), SMS_MOBILENO VARCHAR(20),
    SMS_SENTTO VARCHAR(100), SMS_SENTFROM INT, SMS_DATETIME DATETIME, SMS_STATUS VARCHAR(500)
)
GO
CREATE PROCEDURE sp_STD_Select @userid VARCHAR(30), @pass VARCHAR(50)
AS
BEGIN
    SELECT ADMNO, STD_NAME FROM STD_MASTER WHERE ADMNO = @userid AND PASSWORD = @pass
END
GO
CREATE PROCEDURE sp_IsUserExist @userName VARCHAR(50), @empCode INT
AS
BEGIN
    SELECT login_id FROM user_Master WHERE login_id = @userName OR EMP_CODE = @empCode
END
GO
CREATE PROCEDURE sp_UserPass_Select @userid VARCHAR(50)
AS
BEGIN
    SELECT password FROM user_Master WHERE login_id = @userid
END
GO
CREATE PROCEDURE sp_User_Update @userid VARCHAR(50), @pass VARCHAR(50)
AS
BEGIN
    UPDATE user_Master SET password = @pass WHERE login_id = @userid
END
GO
CREATE PROCEDURE sp_LoadRights_By_Role @RoleID INT
AS
BEGIN
    SELECT Menu_Links.PAGE_LEFT_ID, Menu_Links.PAGE_URL FROM USER_RIGHTS
        INNER JOIN Menu_Links ON Menu_Links.PAGE_LEFT_ID = USER_RIGHTS.PageLeftID WHERE USER_RIGHTS.RoleID = @RoleID
END
GO
CREATE PROCEDURE sp_User_ID_Create @empid INT, @userid VARCHAR(50), @pass VARCHAR(50), @secQ VARCHAR(200), @secA VARCHAR(200)
AS
BEGIN
    INSERT INTO user_Master (login_id, password, EMP_CODE, secQuestion, secAns, status) VALUES (@userid, @pass, @empid, @secQ, @secA, 1)
END
GO
-- Gives a role a page once: an earlier grant of the same page is replaced.
CREATE PROCEDURE sp_UserRights_AddDelete @RoleID INT, @PageLeftID INT
AS
BEGIN
    DELETE FROM USER_RIGHTS WHERE RoleID = @RoleID AND PageLeftID = @PageLeftID
    INSERT INTO USER_RIGHTS (RoleID, PageLeftID) VALUES (@RoleID, @PageLeftID)
END
GO
CREATE PROCEDURE sp_UserRights_Delete @RoleID INT, @PageLeftID INT
AS
BEGIN
    DELETE FROM USER_RIGHTS WHERE RoleID = @RoleID AND PageLeftID = @PageLeftID
END
GO
CREATE PROCEDURE sp_EmpRoleInsert @RoleID INT, @EmplCode INT, @AssignBy VARCHAR(50), @Remark VARCHAR(200)
AS
BEGIN
    INSERT INTO RoleDetail (RoleID, EmplCode, AssignBy, Remark, Status) VALUES (@RoleID, @EmplCode, @AssignBy, @Remark, 1)
END
GO
CREATE PROCEDURE SMS_MASTER_INSERT @SMS_ID INT, @SMS_CONTENT VARCHAR(1000), @SMS_HEADER VARCHAR(100), @SMS_MOBILENO VARCHAR(20),
    @SMS_SENTTO VARCHAR(100), @SMS_SENTFROM INT, @SMS_DATETIME DATETIME, @SMS_STATUS VARCHAR(500)
AS
BEGIN
    INSERT INTO SMS_MASTER (SMS_ID, SMS_CONTENT, SMS_HEADER, SMS_MOBILENO, SMS_SENTTO, SMS_SENTFROM, SMS_DATETIME, SMS_STATUS)
        VALUES (@SMS_ID, @SMS_CONTENT, @SMS_HEADER, @SMS_MOBILENO, @SMS_SENTTO, @SMS_SENTFROM, @SMS_DATETIME, @SMS_STATUS)
END
GO
-- The login name of an employee's account.
CREATE FUNCTION dbo.GetUserName(@empCode INT) RETURNS VARCHAR(100)
AS
BEGIN
    RETURN (SELECT login_id FROM user_Master WHERE EMP_CODE = @empCode)
END
GO
