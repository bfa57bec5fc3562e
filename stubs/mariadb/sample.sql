-- Sample data for the stand-in database: tables designed in the metadata store for project MES, catalog
-- CAT1 (T_ORDER, not yet in the database; T_CUSTOMER, whose database columns differ; T_PRODUCT, as the
-- database has it) and for project COST, catalog CAT3 (T_COST_ITEM).
INSERT INTO TTA_META_COLUMN (PROJECT_ENAME, TTA_CATALOG, TABLE_ENAME, COLUMN_ENAME, COLUMN_CNAME, DATA_TYPE, DATA_LENGTH, DATA_SCALE, NULLABLE, COLUMN_ORDER) VALUES
  ('MES', 'CAT1', 'T_ORDER', 'ORDER_NO', '订单号', 'VARCHAR2', 20, 0, 'N', 1),
  ('MES', 'CAT1', 'T_ORDER', 'AMOUNT', '金额', 'NUMBER', 12, 2, 'Y', 2),
  ('MES', 'CAT1', 'T_ORDER', 'ORDERED_AT', '下单时间', 'DATE', 0, 0, 'Y', 3),
  ('MES', 'CAT1', 'T_CUSTOMER', 'ID', '编号', 'NUMBER', 10, 0, 'N', 1),
  ('MES', 'CAT1', 'T_CUSTOMER', 'NAME', '名称', 'VARCHAR2', 60, 0, 'Y', 2),
  ('MES', 'CAT1', 'T_CUSTOMER', 'PHONE', '电话', 'VARCHAR2', 20, 0, 'Y', 3),
  ('MES', 'CAT1', 'T_PRODUCT', 'CODE', '产品号', 'VARCHAR2', 16, 0, 'N', 1),
  ('MES', 'CAT1', 'T_PRODUCT', 'TITLE', '品名', 'VARCHAR2', 100, 0, 'Y', 2),
  ('COST', 'CAT3', 'T_COST_ITEM', 'ITEM_NO', '成本项', 'VARCHAR2', 20, 0, 'N', 1),
  ('COST', 'CAT3', 'T_COST_ITEM', 'COST', '成本', 'NUMBER', 14, 2, 'Y', 2);

CREATE TABLE T_CUSTOMER (ID NUMBER(10) NOT NULL, NAME VARCHAR2(20));
CREATE TABLE T_PRODUCT (CODE VARCHAR2(16) NOT NULL, TITLE VARCHAR2(100));
