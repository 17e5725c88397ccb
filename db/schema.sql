-- The CMS database: the boxes with their site's preview and production service URLs, and the
-- content items placed in them.
CREATE TABLE IF NOT EXISTS box
(
    box_id INT NOT NULL PRIMARY KEY,
    site_svc_prev VARCHAR(255) NOT NULL,
    site_svc_prod VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS content
(
    content_id INT NOT NULL PRIMARY KEY,
    box_id INT NOT NULL,
    status INT NOT NULL,
    is_published BOOLEAN NOT NULL,
    is_deployed BOOLEAN NOT NULL,
    expire_date DATETIME NULL,
    op_usr_id VARCHAR(50) NULL,
    FOREIGN KEY (box_id) REFERENCES box (box_id)
);

-- The content whose expiry date has passed and that is still published or deployed.
CREATE OR REPLACE PROCEDURE sp_content_expire()
    SELECT c.content_id, c.box_id, c.is_published AS isPublished, c.is_deployed AS isDeployed,
        b.site_svc_prev, b.site_svc_prod
    FROM content c JOIN box b ON b.box_id = c.box_id
    WHERE c.expire_date < NOW() AND (c.is_published OR c.is_deployed);
