-- PCSECRETARY: the server's user accounts, kept by FenneTro (009) and read by QuataRa (014) and
-- LocalRalvavanAccounts (018). Each user's own database is named after the UserID. The
-- Parameters table (the admin password) is created by FenneTro on first use.
CREATE TABLE [dbo].[UserTable] (
	[UserID] [bigint] IDENTITY (1, 1) NOT NULL PRIMARY KEY,
	[FirstName] [nvarchar] (100) NULL,
	[LastName] [nvarchar] (100) NULL,
	[Email] [nvarchar] (100) NULL,
	[Password] [nvarchar] (50) NULL,
	[Status] [int] NULL,
	[TOKEN] [nvarchar] (50) NULL,
	[SecretToken] [nvarchar] (50) NULL
)
GO
