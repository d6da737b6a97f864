namespace ZetaLongPaths { }
