-- Schema of the stand-in for CSP's Oracle auth database (JALTATOR_AUTH_Connection): PostgreSQL
-- replaces Oracle here. DataProcessorOracle's SQL runs unchanged: JALTATOR_AUTH_USER_ROLE is a view
-- over the role rows that adds Oracle's sysdate as a column, so its bare `sysdate` resolves.
CREATE TABLE JALTATOR_AUTH_USER_ROLE_ROWS (
    STAFF_ID  VARCHAR(20) NOT NULL,
    APP_CODE  VARCHAR(20) NOT NULL,
    ROLE_CODE VARCHAR(20) NOT NULL,
    FROM_DATE TIMESTAMP   NOT NULL,
    TO_DATE   TIMESTAMP   NOT NULL
);

CREATE VIEW JALTATOR_AUTH_USER_ROLE AS
    SELECT r.STAFF_ID, r.APP_CODE, r.ROLE_CODE, r.FROM_DATE, r.TO_DATE, LOCALTIMESTAMP AS sysdate
    FROM JALTATOR_AUTH_USER_ROLE_ROWS r;
