-- VelviRa database schema for Microsoft SQL Server (T-SQL). Every table, column, stored procedure
-- and function that the code names. Batches are separated by GO lines.

-- ===== Results site: courses, exams and results =====

-- ===== Users and administration =====

-- Login accounts of staff (EMP_CODE is EMP_MASTER.EMP_ID); status 1 is an active account.
CREATE TABLE user_Master (
    login_id VARCHAR(50) PRIMARY KEY, password VARCHAR(50) NOT NULL, EMP_CODE INT NOT NULL,
    status BIT NOT NULL DEFAULT 1, secQuestion VARCHAR(200), secAns VARCHAR(200)
)
GO
-- UserMaster.GetUserDetail: the active user's employee code and name (no row: refused).
CREATE PROCEDURE sp_User_Select
    @userid VARCHAR(50), @pass VARCHAR(50)
AS
    SELECT user_Master.EMP_CODE, EMP_MASTER.EMP_NAME FROM user_Master
    INNER JOIN EMP_MASTER ON EMP_MASTER.EMP_ID = user_Master.EMP_CODE
    WHERE user_Master.login_id = @userid AND user_Master.password = @pass AND user_Master.status = 1
GO
-- The administrator account to try the site with (README, "Log in").
INSERT INTO user_Master(login_id, password, EMP_CODE, status, secQuestion, secAns)
VALUES('admin', 'Admin@123', 1001, 1, 'First college?', 'VelviRa')
GO

-- ===== Hospital tables and functions (CGenFunctions) =====

-- ===== User rights, students and SMS (UserMaster, CGenFunctions.SendSMSforHR) =====
