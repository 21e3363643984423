-- VelviRa database schema for Microsoft SQL Server (T-SQL). Every table, column, stored procedure
-- and function that the code names. Batches are separated by GO lines.

-- ===== Results site: courses, exams and results =====

-- ===== Users and administration =====

-- ===== Hospital tables and functions (CGenFunctions) =====

-- ===== User rights, students and SMS (UserMaster, CGenFunctions.SendSMSforHR) =====
