-- The tests' rows
INSERT INTO MGROUP VALUES ('EST_ADMIN', '管理', NULL, 0), ('G1', '一課', 'EST_ADMIN', 1), ('G11', '一係', 'G1', 2),
    ('G2', '二課', 'EST_ADMIN', 3);
INSERT INTO MUSERLVL VALUES (13, '管理者');
INSERT INTO MUSER (CUSERID, CPASSWD, CUSERNAME, NUSERLVL, CGRPID) VALUES
    ('u1', 'pw1', '一郎', 13, 'G1'), ('u2', 'd73efd0695871b6b31571d93cde99af1', '二郎', 1, 'G2');
INSERT INTO MCONFIG VALUES (11, 150, NULL), (12, NULL, '1'), (13, NULL, '0'), (20, 12, NULL);
INSERT INTO MDIV VALUES (1, 1, 'A', 1.5, NULL, NULL, '0', 2), (1, 2, 'B', 2, NULL, NULL, '1', 1);
INSERT INTO MPRIBASE VALUES (1, '単価', 1), (2, '原価', 0);
INSERT INTO MCUSTOMER VALUES ('C1', '顧客', 1);
INSERT INTO MPROCESS VALUES (1, '設計', '0', 1), (2, '製造', '1', 2);
INSERT INTO TPROJ (CPROJID, CPROJNAME, CPARENTID, CGRPID, NSORT) VALUES ('P1', '親', NULL, 'G1', 1),
    ('P2', '子', 'P1', 'G1', 2), ('P3', '孫', 'P2', 'G1', 3), ('Q', '他', NULL, 'G2', 4);
INSERT INTO TPROJHST VALUES ('P1', 1, 1, '2026-01-01', 10, '初版', 'a'), ('P1', 1, 2, '2026-02-01', 20, '二版', 'b'),
    ('P1', 1, 3, '2026-03-01', 30, '三版', 'c');
INSERT INTO sexcl VALUES ('P1', 'u1', 'テスト', '2026-04-01 09:30:00');
INSERT INTO TFUNCTION (CPROJID, CVALID, NUFP, NFP, NLOC) VALUES ('P1', '0', 10, 20, 300), ('P1', '0', 5, 6, 7),
    ('P1', '1', 100, 100, 100);
INSERT INTO TCHARGE VALUES ('P1', 1, 1, 10, 4, 50), ('P1', 2, 1, 5, 1, 20), ('P1', 3, 1, 7, 3, 9), ('P1', 1, 2, 100, 100, 100);
