-- Lists items for GetAll. GetAllQueryBuilder.Build fills in the WHERE clause, the ORDER BY clause
-- and the joins that the ordering needs; @Skip and @Take page the result.
-- Result sets: the total count; the page of items; their resources; their metadata.
SET NOCOUNT ON;

DECLARE @ids TABLE (RowNumber int IDENTITY(1,1) PRIMARY KEY, Id int NOT NULL);

INSERT INTO @ids (Id)
SELECT item.Id
FROM GM_Item AS item
LEFT JOIN GM_Resource AS res ON res.ItemId = item.Id
LEFT JOIN GM_Metadata AS metadata ON metadata.ItemId = item.Id
LEFT JOIN GM_MetadataDefinition AS metadataDefinition ON metadataDefinition.Id = metadata.MetadataDefinitionId
{2}
{0}
GROUP BY item.Id
{1};

DECLARE @page TABLE (Id int NOT NULL PRIMARY KEY, RowNumber int NOT NULL);

INSERT INTO @page (Id, RowNumber)
SELECT Id, RowNumber FROM @ids WHERE RowNumber > @Skip AND RowNumber <= @Skip + @Take;

SELECT COUNT(*) AS totalCount FROM @ids;

SELECT item.Id, item.ItemTypeId, itemType.Name AS ItemTypeName, item.Created, item.Modified,
    createdBy.PrincipalID AS createdByPrincipalId, createdBy.LoginName AS createdByLoginName,
    createdBy.DisplayName AS createdByDisplayName, createdBy.Email AS createdByEmail,
    createdBy.GroupId AS createdByGroupId, createdBy.Type AS createdByType,
    modifiedBy.PrincipalID AS modifiedByPrincipalId, modifiedBy.LoginName AS modifiedByLoginName,
    modifiedBy.DisplayName AS modifiedByDisplayName, modifiedBy.Email AS modifiedByEmail,
    modifiedBy.GroupId AS modifiedByGroupId, modifiedBy.Type AS modifiedByType
FROM @page AS page
INNER JOIN GM_Item AS item ON item.Id = page.Id
INNER JOIN GM_ItemType AS itemType ON itemType.Id = item.ItemTypeId
LEFT JOIN Principal AS createdBy ON createdBy.PrincipalID = item.CreatedBy
LEFT JOIN Principal AS modifiedBy ON modifiedBy.PrincipalID = item.ModifiedBy
ORDER BY page.RowNumber;

SELECT res.ItemId, res.Name, res.Data
FROM @page AS page
INNER JOIN GM_Resource AS res ON res.ItemId = page.Id
ORDER BY page.RowNumber, res.Id;

SELECT metadata.ItemId, metadata.MetadataName, metadata.ValueText, metadata.ValueBool,
    metadata.ValueTermId, metadata.ValuePrincipalId,
    principal.PrincipalID, principal.LoginName, principal.DisplayName, principal.Email,
    principal.GroupId, principal.Type
FROM @page AS page
INNER JOIN GM_Metadata AS metadata ON metadata.ItemId = page.Id
LEFT JOIN Principal AS principal ON principal.PrincipalID = metadata.ValuePrincipalId
ORDER BY page.RowNumber, metadata.Id;
