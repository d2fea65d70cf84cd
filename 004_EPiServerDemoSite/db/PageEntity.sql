-- The demo site's PageEntity store on PostgreSQL: one row per page that has community data (its
-- comments), and the functions that the site's PageEntityFactory calls. The start command applies
-- this file on each start; it changes nothing that is already there.
-- Rows are read by position: page GUID, ID, entity type, site ID.
CREATE TABLE IF NOT EXISTS PageEntity (
    PageGUID uuid NOT NULL,
    ID serial PRIMARY KEY,
    EntityType integer NOT NULL,
    SiteID integer NOT NULL
);
CREATE INDEX IF NOT EXISTS PageEntity_PageGUID ON PageEntity (PageGUID);

CREATE OR REPLACE FUNCTION spGetPageEntityByID(p_id integer) RETURNS SETOF PageEntity AS $$
    SELECT PageGUID, ID, EntityType, SiteID FROM PageEntity WHERE ID = p_id;
$$ LANGUAGE sql STABLE;

CREATE OR REPLACE FUNCTION spGetPageEntityByPageGUID(p_pageGUID uuid) RETURNS SETOF PageEntity AS $$
    SELECT PageGUID, ID, EntityType, SiteID FROM PageEntity WHERE PageGUID = p_pageGUID ORDER BY ID LIMIT 1;
$$ LANGUAGE sql STABLE;

CREATE OR REPLACE FUNCTION spGetPageEntities() RETURNS SETOF PageEntity AS $$
    SELECT PageGUID, ID, EntityType, SiteID FROM PageEntity ORDER BY ID;
$$ LANGUAGE sql STABLE;

CREATE OR REPLACE FUNCTION spGetPageEntities(p_entityType integer) RETURNS SETOF PageEntity AS $$
    SELECT PageGUID, ID, EntityType, SiteID FROM PageEntity WHERE EntityType = p_entityType ORDER BY ID;
$$ LANGUAGE sql STABLE;

-- Returns the new row's ID.
CREATE OR REPLACE FUNCTION spAddPageEntity(p_pageGUID uuid, p_entityType integer, p_siteID integer) RETURNS integer AS $$
    INSERT INTO PageEntity (PageGUID, EntityType, SiteID) VALUES (p_pageGUID, p_entityType, p_siteID) RETURNING ID;
$$ LANGUAGE sql;

-- Returns the ID, or null when there is no such row.
CREATE OR REPLACE FUNCTION spUpdatePageEntity(p_id integer, p_entityType integer, p_siteID integer) RETURNS integer AS $$
    UPDATE PageEntity SET EntityType = p_entityType, SiteID = p_siteID WHERE ID = p_id RETURNING ID;
$$ LANGUAGE sql;

-- Returns the ID, or null when there is no such row.
CREATE OR REPLACE FUNCTION spRemovePageEntity(p_id integer) RETURNS integer AS $$
    DELETE FROM PageEntity WHERE ID = p_id RETURNING ID;
$$ LANGUAGE sql;
