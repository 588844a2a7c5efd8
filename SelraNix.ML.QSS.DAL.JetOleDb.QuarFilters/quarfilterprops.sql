-- The quarantine filter definitions: one row a filter, with the four built-in filters, whose
-- definitions are generated when they are loaded.
CREATE TABLE quarfilterprops (
	fltid					VARCHAR(255) NOT NULL PRIMARY KEY,
	fltdisplayname			VARCHAR(255),
	fltsysflag				BOOLEAN NOT NULL,
	fltautprgflag			BOOLEAN NOT NULL,
	fltautprginterval		INT,
	fltrssflag				BOOLEAN NOT NULL,
	fltrssupdateinterval	INT,
	fltrssmaxitems			INT,
	fltrssprivguidflag		BOOLEAN NOT NULL,
	fltrssprivguid			VARCHAR(255),
	fltdefstring			TEXT
);
INSERT INTO quarfilterprops VALUES ('allitems', 'All items', 1, 0, 0, 0, 10, 100, 0, '', '<xml></xml>');
INSERT INTO quarfilterprops VALUES ('today', 'Today', 1, 0, 0, 0, 10, 100, 0, '', '<xml></xml>');
INSERT INTO quarfilterprops VALUES ('yesterday', 'Yesterday', 1, 0, 0, 0, 10, 100, 0, '', '<xml></xml>');
INSERT INTO quarfilterprops VALUES ('thisweek', 'This week', 1, 0, 0, 0, 10, 100, 0, '', '<xml></xml>');
