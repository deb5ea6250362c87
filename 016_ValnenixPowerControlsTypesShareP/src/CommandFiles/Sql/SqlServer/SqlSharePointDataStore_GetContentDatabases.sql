-- The content databases of a farm, read from its configuration database: each SPContentDatabase object with the
-- web application a Dependencies row ties it to. No Server column: the content databases are opened on the
-- configuration database's server.
SELECT db.Id, db.Name, app.Id AS ApplicationId
FROM Objects db
JOIN Classes dc ON dc.Id = db.ClassId
JOIN Dependencies dep ON dep.ObjectId = db.Id OR dep.DependantId = db.Id
JOIN Objects app ON app.Id = CASE WHEN dep.ObjectId = db.Id THEN dep.DependantId ELSE dep.ObjectId END
JOIN Classes ac ON ac.Id = app.ClassId
WHERE dc.FullName LIKE 'Microsoft.SharePoint.Administration.SPContentDatabase,%'
  AND ac.FullName LIKE 'Microsoft.SharePoint.Administration.SP%WebApplication,%'
ORDER BY db.Name
