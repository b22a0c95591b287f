-- Stand-in for the maker's surface tables: the items of a surface and its fields.
CREATE TABLE IF NOT EXISTS pal_SurfaceItem (
    recId INT AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS pal_SurfaceField (
    recId INT PRIMARY KEY,
    fieldName VARCHAR(100) NOT NULL
);

INSERT IGNORE INTO pal_SurfaceField (recId, fieldName) VALUES (1, 'billingInstructions');
