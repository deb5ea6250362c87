-- Every site (web) of the database, for the counts.
SELECT Id, SiteId, ParentWebId
FROM Webs
