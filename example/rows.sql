-- The example's rows. Users (passwords are stored as estComCls checks them: MD5 of the UTF-16 text):
--   admin / admin123, level 13 (user + PM + admin), group EST_ADMIN
--   user1 / user123,  level 1 (user), group G1
INSERT INTO MGROUP VALUES ('EST_ADMIN', '管理者', NULL, 0), ('G1', '開発部', 'EST_ADMIN', 1),
    ('G11', '開発一課', 'G1', 2), ('G2', '営業部', 'EST_ADMIN', 3);
INSERT INTO MUSERLVL VALUES (1, '一般'), (13, '管理者');
INSERT INTO MUSER (CUSERID, CPASSWD, CUSERNAME, NUSERLVL, CGRPID) VALUES
    ('admin', 'c36725de6a71af4a302b55c0ab4fabcc', '管理 太郎', 13, 'EST_ADMIN'),
    ('user1', 'a276bddfe69b9151b38e6e497ba26b02', '一般 花子', 1, 'G1');
INSERT INTO MDIV (NDID, NVAL, CNAME, CDEF, NSORT) VALUES
    (7, 1, '要件定義', '0', 1), (7, 2, '設計', '1', 2), (7, 3, '製造', '0', 3), (7, 4, '試験', '0', 4);
INSERT INTO MCUSTOMER VALUES ('C001', '山田商事', 1);
INSERT INTO MCONFIG VALUES (11, 160, NULL), (12, NULL, '1'), (13, NULL, '0'), (20, 15, NULL);
