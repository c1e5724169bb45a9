-- Stand-in for the shop's WooCommerce tables, with only the columns the batch job reads and updates.
DROP TABLE IF EXISTS wp_posts, wp_wc_product_meta_lookup, wp_postmeta;
CREATE TABLE wp_posts (
  ID bigint unsigned NOT NULL PRIMARY KEY,
  post_modified datetime NOT NULL,
  post_modified_gmt datetime NOT NULL
);
CREATE TABLE wp_wc_product_meta_lookup (
  product_id bigint NOT NULL PRIMARY KEY,
  sku varchar(100) NULL,
  min_price decimal(19,4) NULL,
  max_price decimal(19,4) NULL
);
CREATE TABLE wp_postmeta (
  meta_id bigint unsigned NOT NULL AUTO_INCREMENT PRIMARY KEY,
  post_id bigint unsigned NOT NULL,
  meta_key varchar(255) NULL,
  meta_value longtext NULL
);
INSERT INTO wp_posts VALUES
  (101, '2024-06-01 10:00:00', '2024-06-01 16:00:00'),
  (102, '2024-06-01 10:00:00', '2024-06-01 16:00:00'),
  (103, '2024-06-01 10:00:00', '2024-06-01 16:00:00'),
  (201, '2024-06-01 10:00:00', '2024-06-01 16:00:00'),
  (202, '2024-06-01 10:00:00', '2024-06-01 16:00:00');
INSERT INTO wp_wc_product_meta_lookup VALUES
  (101, 'LIB001', 100, 100), (102, 'LIB002', 150, 150), (103, 'LIB003', 200, 200),
  (201, 'TT1001', 19.99, 19.99), (202, 'TT1002', 11.95, 11.95);
INSERT INTO wp_postmeta (post_id, meta_key, meta_value)
  SELECT p.ID, k.meta_key, '' FROM wp_posts p CROSS JOIN
    (SELECT '_regular_price' AS meta_key UNION ALL SELECT '_price' UNION ALL SELECT '_weight'
     UNION ALL SELECT '_length' UNION ALL SELECT '_width' UNION ALL SELECT '_height'
     UNION ALL SELECT 'paginas' UNION ALL SELECT 'formato' UNION ALL SELECT 'editorial') k
  ORDER BY p.ID;
