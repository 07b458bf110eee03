/*
 * Translates interface strings from English into the supported languages by looking them up in
 * per-language tables keyed by the exact English text. Normalize maps any unsupported language
 * code to English, and Translate falls back to the English text whenever a table or an entry is
 * missing, so callers get a displayable string. HasTranslation and ResolveEnglish work in the
 * other direction. The first tests whether a string is a known English key, and the second
 * recovers the English key from text that is already translated, so text shown in one language can
 * be mapped back and translated into another. The static tables are built once, in declaration
 * order, when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace YTDDownloader
{
    /// <summary>
    /// Static initializers run top to bottom: AvailableLanguages, then Translations, then
    /// TranslationKeys, which reads Translations. If TranslationKeys were declared above
    /// Translations, it would read a null field and type initialization would fail.
    /// </summary>
    public static class LanguageCatalog
    {
        /// <summary>
        /// Trims and lowercases the code, then requires an exact match with one of the listed
        /// codes. Region-qualified codes are not shortened: "fr-FR" and "pt-BR" both become "en",
        /// while " DE " becomes "de". Null, empty and whitespace input also give "en", so the
        /// result is always one of the listed codes.
        /// </summary>
        public static string Normalize(string? code)
        {
            // Returning here keeps Trim from being called on null.
            if (string.IsNullOrWhiteSpace(code))
            {
                // English is the fallback for every unusable code because it needs no table.
                return "en";
            }

            // ToLowerInvariant gives the same result under every current culture, so "JA" always
            // becomes "ja".
            var normalized = code.Trim().ToLowerInvariant();
            // A linear scan over ten entries. The == comparison on Code is ordinal and
            // case-sensitive, which is why the lowercase step above is needed.
            return AvailableLanguages.Any(language => language.Code == normalized) ? normalized : "en";
        }

        /// <summary>
        /// True when the text is a key in at least one language table, not in every one. "Checking
        /// saved login..." has entries only for Spanish and Chinese, yet it counts as translatable,
        /// while Translate("de", ...) still returns it in English. Only exact, case-sensitive
        /// matches count.
        /// </summary>
        public static bool HasTranslation(string englishText)
        {
            // The empty check comes first, so null and empty strings always report false without
            // reaching the set.
            return !string.IsNullOrEmpty(englishText) && TranslationKeys.Contains(englishText);
        }

        /// <summary>
        /// Normalizes the code, returns English text unchanged, then looks the text up in that
        /// language's table. Every miss returns the input, so unknown codes and strings get the
        /// English text back. For example, Translate("de", "Batch queue") returns "Batch queue"
        /// because the German table has no such key. Translate("xx", "Save") returns "Save" because
        /// "xx" normalizes to "en".
        /// </summary>
        public static string Translate(string? code, string englishText)
        {
            // Null and empty text come back as given, so a null input yields null.
            if (string.IsNullOrEmpty(englishText))
            {
                return englishText;
            }

            // Normalizing here lets callers pass raw stored or typed codes such as " Ko " without
            // preparing them.
            var normalized = Normalize(code);
            // English has no table in Translations, so it is answered here without a lookup.
            if (normalized == "en")
            {
                // Returns the same string that was passed in.
                return englishText;
            }

            // Both lookups are ordinal, so "save", or "Save" with a trailing space, finds nothing
            // and falls through to the English text.
            if (Translations.TryGetValue(normalized, out var table) && table.TryGetValue(englishText, out var translated))
            {
                // This is the table's value for this exact key. Any {0}-style placeholders in it
                // are still unfilled.
                return translated;
            }

            // Reached when the language's table lacks the key, so the untranslated English string
            // is shown instead.
            return englishText;
        }

        /// <summary>
        /// Maps a displayed string back to its English key. A known English key returns at once.
        /// Otherwise every table is scanned for an entry whose translation equals the text, and
        /// that entry's key is returned. Text that matches nothing comes back unchanged, so calling
        /// this on text that was never translated returns it as is.
        /// </summary>
        public static string ResolveEnglish(string text)
        {
            // Checked first so that text which is both an English key and a translation, such as
            // "Cookies" or "Downloads", resolves to itself rather than to whatever pair the scan
            // meets.
            if (HasTranslation(text))
            {
                // The text is already English, so nothing is changed.
                return text;
            }

            // The scan is linear over every pair in every table, which means several hundred
            // comparisons for a miss. A translation shared by two keys, such as the German
            // "Zurück" for both "Back" and "Previous", resolves to the key of whichever pair the
            // enumeration reaches first.
            foreach (var dictionary in Translations.Values)
            {
                // Walks the pairs of one language table. The language itself is not tracked, so
                // the result does not say which language matched.
                foreach (var pair in dictionary)
                {
                    // Ordinal comparison means any difference in case or whitespace from the table
                    // text prevents a match.
                    if (string.Equals(pair.Value, text, StringComparison.Ordinal))
                    {
                        // The first match in any table ends the search.
                        return pair.Key;
                    }
                }
            }

            // Text that is neither a known key nor any table's translation passes through
            // unchanged.
            return text;
        }

        /// <summary>
        /// Builds one language table from a flat argument list read as key, value, key, value. The
        /// loop stops when fewer than two elements remain, so an odd trailing element is dropped:
        /// Map("Save", "Guardar", "Add") yields only Save mapped to Guardar.
        /// </summary>
        private static Dictionary<string, string> Map(params string[] pairs)
        {
            // The ordinal comparer makes lookups case-sensitive and independent of culture,
            // matching the exact English text.
            var dictionary = new Dictionary<string, string>(StringComparer.Ordinal);
            // The condition index + 1 < Length ensures the value element exists. With six elements
            // the loop visits 0, 2 and 4.
            for (var index = 0; index + 1 < pairs.Length; index += 2)
            {
                // Assigning through the indexer lets a repeated key keep its last value instead of
                // throwing as Add would.
                dictionary[pairs[index]] = pairs[index + 1];
            }

            return dictionary;
        }

        /// <summary>
        /// Lists the ten supported languages with their native display names, and Normalize accepts
        /// only these codes. English is listed but has no entry in Translations, while each of the
        /// other nine has one table below. Adding a language therefore means adding an entry in
        /// both places, with a lowercase code so that Normalize can match it.
        /// </summary>
        public static readonly IReadOnlyList<LanguageOption> AvailableLanguages = new List<LanguageOption>
        {
            new LanguageOption { Code = "en", DisplayName = "English" },
            new LanguageOption { Code = "es", DisplayName = "Español" },
            new LanguageOption { Code = "zh", DisplayName = "中文" },
            new LanguageOption { Code = "pt", DisplayName = "Português" },
            new LanguageOption { Code = "fr", DisplayName = "Français" },
            new LanguageOption { Code = "de", DisplayName = "Deutsch" },
            new LanguageOption { Code = "ja", DisplayName = "日本語" },
            new LanguageOption { Code = "ko", DisplayName = "한국어" },
            new LanguageOption { Code = "ru", DisplayName = "Русский" },
            new LanguageOption { Code = "ar", DisplayName = "العربية" }
        };

        /// <summary>
        /// Per-language tables keyed by the English source text. Coverage varies. The Spanish and
        /// Chinese tables have the most entries, the Portuguese and French ones omit a few, and the
        /// German, Japanese, Korean, Russian and Arabic tables omit more, such as the account and
        /// cookie options. Translate shows English for any missing key. Keys must match the strings
        /// passed to Translate character for character, including trailing periods and ellipses.
        /// Entries with {0}, {1} and {2} keep those placeholders in the translation, so the text
        /// can be formatted after translating.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Translations =
            new Dictionary<string, Dictionary<string, string>>
            {
                ["es"] = Map(
                    "Professional video downloads", "Descargas de video profesionales",
                    "Language", "Idioma",
                    "Minimize", "Minimizar",
                    "Maximize", "Maximizar",
                    "Restore Down", "Restaurar",
                    "Close", "Cerrar",
                    "Downloads", "Descargas",
                    "Search", "Buscar",
                    "Library", "Biblioteca",
                    "Settings", "Configuración",
                    "Log", "Registro",
                    "Light", "Claro",
                    "Dark", "Oscuro",
                    "System", "Sistema",
                    "Paste a YouTube video or playlist URL, then choose the default download format.", "Pega una URL de video o lista de YouTube y elige el formato predeterminado.",
                    "Batch queue", "Cola por lotes",
                    "Paste YouTube URL here", "Pega la URL de YouTube aquí",
                    "Default format for newly added downloads", "Formato predeterminado para nuevas descargas",
                    "Paste", "Pegar",
                    "Get video", "Obtener video",
                    "Queue", "Cola",
                    "Ready when you are", "Listo cuando tú lo estés",
                    "No downloads queued", "No hay descargas en cola",
                    "Paste a URL above, or use Search to add videos without leaving the app.", "Pega una URL arriba o usa Buscar para agregar videos sin salir de la app.",
                    "Start All", "Iniciar todo",
                    "Cancel All", "Cancelar todo",
                    "Delete Completed", "Borrar completadas",
                    "Retry Failed", "Reintentar fallidas",
                    "Back", "Atrás",
                    "Forward", "Adelante",
                    "Go", "Ir",
                    "Home", "Inicio",
                    "Refresh", "Actualizar",
                    "Search library", "Buscar biblioteca",
                    "Play", "Reproducir",
                    "Title", "Título",
                    "Type", "Tipo",
                    "Added", "Agregado",
                    "Add to Queue", "Agregar a cola",
                    "Delete", "Eliminar",
                    "View", "Vista",
                    "Tiles", "Mosaicos",
                    "Details", "Detalles",
                    "Previous", "Anterior",
                    "Next", "Siguiente",
                    "Per page", "Por página",
                    "Download folder", "Carpeta de descargas",
                    "Browse", "Examinar",
                    "Browser", "Navegador",
                    "Default website", "Sitio predeterminado",
                    "Save", "Guardar",
                    "Add download items to Library", "Agregar descargas a la biblioteca",
                    "Network and identity", "Red e identidad",
                    "Use proxy", "Usar proxy",
                    "Test", "Probar",
                    "Use account for downloads", "Usar cuenta para descargas",
                    "Website", "Sitio web",
                    "Username", "Usuario",
                    "Password", "Contraseña",
                    "Add", "Agregar",
                    "Delete All Accounts", "Eliminar todas las cuentas",
                    "Cookies", "Cookies",
                    "Use cookies for downloads", "Usar cookies para descargas",
                    "No cookie file selected", "No hay archivo de cookies seleccionado",
                    "Select", "Seleccionar",
                    "Clear", "Limpiar",
                    "My Downloads", "Mis descargas",
                    "Checking saved login...", "Comprobando inicio guardado...",
                    "Please wait...", "Espera...",
                    "Ready", "Listo",
                    "App initialized successfully", "Aplicación iniciada correctamente",
                    "{0} item(s)", "{0} elemento(s)",
                    "{0} item(s) - page {1} of {2}", "{0} elemento(s) - página {1} de {2}"),

                ["zh"] = Map(
                    "Professional video downloads", "专业视频下载",
                    "Language", "语言",
                    "Minimize", "最小化",
                    "Maximize", "最大化",
                    "Restore Down", "还原",
                    "Close", "关闭",
                    "Downloads", "下载",
                    "Search", "搜索",
                    "Library", "库",
                    "Settings", "设置",
                    "Log", "日志",
                    "Light", "浅色",
                    "Dark", "深色",
                    "System", "系统",
                    "Paste a YouTube video or playlist URL, then choose the default download format.", "粘贴 YouTube 视频或播放列表 URL，然后选择默认下载格式。",
                    "Batch queue", "批量队列",
                    "Paste YouTube URL here", "在此粘贴 YouTube URL",
                    "Default format for newly added downloads", "新下载的默认格式",
                    "Paste", "粘贴",
                    "Get video", "获取视频",
                    "Queue", "队列",
                    "Ready when you are", "准备就绪",
                    "No downloads queued", "没有排队下载",
                    "Paste a URL above, or use Search to add videos without leaving the app.", "在上方粘贴 URL，或使用搜索在应用内添加视频。",
                    "Start All", "全部开始",
                    "Cancel All", "全部取消",
                    "Delete Completed", "删除已完成",
                    "Retry Failed", "重试失败项",
                    "Back", "后退",
                    "Forward", "前进",
                    "Go", "前往",
                    "Home", "主页",
                    "Refresh", "刷新",
                    "Search library", "搜索库",
                    "Play", "播放",
                    "Title", "标题",
                    "Type", "类型",
                    "Added", "添加时间",
                    "Add to Queue", "加入队列",
                    "Delete", "删除",
                    "View", "视图",
                    "Tiles", "磁贴",
                    "Details", "详情",
                    "Previous", "上一页",
                    "Next", "下一页",
                    "Per page", "每页",
                    "Download folder", "下载文件夹",
                    "Browse", "浏览",
                    "Browser", "浏览器",
                    "Default website", "默认网站",
                    "Save", "保存",
                    "Add download items to Library", "将下载项添加到库",
                    "Network and identity", "网络和身份",
                    "Use proxy", "使用代理",
                    "Test", "测试",
                    "Use account for downloads", "使用账户下载",
                    "Website", "网站",
                    "Username", "用户名",
                    "Password", "密码",
                    "Add", "添加",
                    "Delete All Accounts", "删除所有账户",
                    "Cookies", "Cookie",
                    "Use cookies for downloads", "下载时使用 Cookie",
                    "No cookie file selected", "未选择 Cookie 文件",
                    "Select", "选择",
                    "Clear", "清除",
                    "My Downloads", "我的下载",
                    "Checking saved login...", "正在检查已保存的登录...",
                    "Please wait...", "请稍候...",
                    "Ready", "就绪",
                    "App initialized successfully", "应用已成功初始化",
                    "{0} item(s)", "{0} 个项目",
                    "{0} item(s) - page {1} of {2}", "{0} 个项目 - 第 {1}/{2} 页"),

                ["pt"] = Map(
                    "Professional video downloads", "Downloads de vídeo profissionais",
                    "Language", "Idioma",
                    "Minimize", "Minimizar",
                    "Maximize", "Maximizar",
                    "Restore Down", "Restaurar",
                    "Close", "Fechar",
                    "Downloads", "Downloads",
                    "Search", "Pesquisar",
                    "Library", "Biblioteca",
                    "Settings", "Configurações",
                    "Log", "Registro",
                    "Light", "Claro",
                    "Dark", "Escuro",
                    "System", "Sistema",
                    "Paste a YouTube video or playlist URL, then choose the default download format.", "Cole a URL de um vídeo ou playlist do YouTube e escolha o formato padrão.",
                    "Batch queue", "Fila em lote",
                    "Paste YouTube URL here", "Cole a URL do YouTube aqui",
                    "Paste", "Colar",
                    "Get video", "Obter vídeo",
                    "Queue", "Fila",
                    "Ready when you are", "Pronto quando você estiver",
                    "No downloads queued", "Nenhum download na fila",
                    "Start All", "Iniciar tudo",
                    "Cancel All", "Cancelar tudo",
                    "Delete Completed", "Excluir concluídos",
                    "Retry Failed", "Tentar falhas",
                    "Back", "Voltar",
                    "Forward", "Avançar",
                    "Go", "Ir",
                    "Home", "Início",
                    "Refresh", "Atualizar",
                    "Search library", "Pesquisar biblioteca",
                    "Play", "Reproduzir",
                    "Title", "Título",
                    "Type", "Tipo",
                    "Added", "Adicionado",
                    "Add to Queue", "Adicionar à fila",
                    "Delete", "Excluir",
                    "View", "Visualizar",
                    "Tiles", "Blocos",
                    "Details", "Detalhes",
                    "Previous", "Anterior",
                    "Next", "Próximo",
                    "Per page", "Por página",
                    "Download folder", "Pasta de downloads",
                    "Browse", "Procurar",
                    "Browser", "Navegador",
                    "Default website", "Site padrão",
                    "Save", "Salvar",
                    "Add download items to Library", "Adicionar downloads à biblioteca",
                    "Network and identity", "Rede e identidade",
                    "Use proxy", "Usar proxy",
                    "Test", "Testar",
                    "Use account for downloads", "Usar conta para downloads",
                    "Website", "Site",
                    "Username", "Usuário",
                    "Password", "Senha",
                    "Add", "Adicionar",
                    "Delete All Accounts", "Excluir todas as contas",
                    "Cookies", "Cookies",
                    "Use cookies for downloads", "Usar cookies para downloads",
                    "No cookie file selected", "Nenhum arquivo de cookies selecionado",
                    "Select", "Selecionar",
                    "Clear", "Limpar",
                    "My Downloads", "Meus downloads",
                    "Ready", "Pronto",
                    "App initialized successfully", "Aplicativo iniciado com sucesso",
                    "{0} item(s)", "{0} item(ns)",
                    "{0} item(s) - page {1} of {2}", "{0} item(ns) - página {1} de {2}"),

                ["fr"] = Map(
                    "Professional video downloads", "Téléchargements vidéo professionnels",
                    "Language", "Langue",
                    "Minimize", "Réduire",
                    "Maximize", "Agrandir",
                    "Restore Down", "Restaurer",
                    "Close", "Fermer",
                    "Downloads", "Téléchargements",
                    "Search", "Rechercher",
                    "Library", "Bibliothèque",
                    "Settings", "Paramètres",
                    "Log", "Journal",
                    "Light", "Clair",
                    "Dark", "Sombre",
                    "System", "Système",
                    "Paste a YouTube video or playlist URL, then choose the default download format.", "Collez l'URL d'une vidéo ou playlist YouTube, puis choisissez le format par défaut.",
                    "Batch queue", "File par lot",
                    "Paste YouTube URL here", "Collez l'URL YouTube ici",
                    "Paste", "Coller",
                    "Get video", "Obtenir la vidéo",
                    "Queue", "File",
                    "Ready when you are", "Prêt quand vous l'êtes",
                    "No downloads queued", "Aucun téléchargement en file",
                    "Start All", "Tout démarrer",
                    "Cancel All", "Tout annuler",
                    "Delete Completed", "Supprimer terminés",
                    "Retry Failed", "Réessayer échecs",
                    "Back", "Retour",
                    "Forward", "Avancer",
                    "Go", "Aller",
                    "Home", "Accueil",
                    "Refresh", "Actualiser",
                    "Search library", "Rechercher dans la bibliothèque",
                    "Play", "Lire",
                    "Title", "Titre",
                    "Type", "Type",
                    "Added", "Ajouté",
                    "Add to Queue", "Ajouter à la file",
                    "Delete", "Supprimer",
                    "View", "Vue",
                    "Tiles", "Tuiles",
                    "Details", "Détails",
                    "Previous", "Précédent",
                    "Next", "Suivant",
                    "Per page", "Par page",
                    "Download folder", "Dossier de téléchargement",
                    "Browse", "Parcourir",
                    "Browser", "Navigateur",
                    "Default website", "Site par défaut",
                    "Save", "Enregistrer",
                    "Add download items to Library", "Ajouter les téléchargements à la bibliothèque",
                    "Network and identity", "Réseau et identité",
                    "Use proxy", "Utiliser un proxy",
                    "Test", "Tester",
                    "Use account for downloads", "Utiliser un compte pour les téléchargements",
                    "Website", "Site web",
                    "Username", "Nom d'utilisateur",
                    "Password", "Mot de passe",
                    "Add", "Ajouter",
                    "Delete All Accounts", "Supprimer tous les comptes",
                    "Cookies", "Cookies",
                    "Use cookies for downloads", "Utiliser les cookies pour les téléchargements",
                    "No cookie file selected", "Aucun fichier de cookies sélectionné",
                    "Select", "Sélectionner",
                    "Clear", "Effacer",
                    "My Downloads", "Mes téléchargements",
                    "Ready", "Prêt",
                    "App initialized successfully", "Application initialisée avec succès",
                    "{0} item(s)", "{0} élément(s)",
                    "{0} item(s) - page {1} of {2}", "{0} élément(s) - page {1} sur {2}"),

                ["de"] = Map(
                    "Professional video downloads", "Professionelle Video-Downloads",
                    "Language", "Sprache",
                    "Minimize", "Minimieren",
                    "Maximize", "Maximieren",
                    "Restore Down", "Wiederherstellen",
                    "Close", "Schließen",
                    "Downloads", "Downloads",
                    "Search", "Suchen",
                    "Library", "Bibliothek",
                    "Settings", "Einstellungen",
                    "Log", "Protokoll",
                    "Light", "Hell",
                    "Dark", "Dunkel",
                    "System", "System",
                    "Paste YouTube URL here", "YouTube-URL hier einfügen",
                    "Paste", "Einfügen",
                    "Get video", "Video laden",
                    "Queue", "Warteschlange",
                    "No downloads queued", "Keine Downloads in der Warteschlange",
                    "Start All", "Alle starten",
                    "Cancel All", "Alle abbrechen",
                    "Delete Completed", "Abgeschlossene löschen",
                    "Retry Failed", "Fehlgeschlagene erneut",
                    "Back", "Zurück",
                    "Forward", "Vorwärts",
                    "Go", "Los",
                    "Home", "Start",
                    "Refresh", "Aktualisieren",
                    "Search library", "Bibliothek durchsuchen",
                    "Play", "Abspielen",
                    "Title", "Titel",
                    "Type", "Typ",
                    "Added", "Hinzugefügt",
                    "Add to Queue", "Zur Warteschlange",
                    "Delete", "Löschen",
                    "View", "Ansicht",
                    "Tiles", "Kacheln",
                    "Details", "Details",
                    "Previous", "Zurück",
                    "Next", "Weiter",
                    "Per page", "Pro Seite",
                    "Download folder", "Download-Ordner",
                    "Browse", "Durchsuchen",
                    "Browser", "Browser",
                    "Default website", "Standard-Website",
                    "Save", "Speichern",
                    "Network and identity", "Netzwerk und Identität",
                    "Use proxy", "Proxy verwenden",
                    "Test", "Testen",
                    "Website", "Website",
                    "Username", "Benutzername",
                    "Password", "Passwort",
                    "Add", "Hinzufügen",
                    "Cookies", "Cookies",
                    "Select", "Auswählen",
                    "Clear", "Leeren",
                    "My Downloads", "Meine Downloads",
                    "Ready", "Bereit",
                    "App initialized successfully", "App erfolgreich initialisiert",
                    "{0} item(s)", "{0} Element(e)",
                    "{0} item(s) - page {1} of {2}", "{0} Element(e) - Seite {1} von {2}"),

                ["ja"] = Map(
                    "Professional video downloads", "プロ向け動画ダウンロード",
                    "Language", "言語",
                    "Minimize", "最小化",
                    "Maximize", "最大化",
                    "Restore Down", "元に戻す",
                    "Close", "閉じる",
                    "Downloads", "ダウンロード",
                    "Search", "検索",
                    "Library", "ライブラリ",
                    "Settings", "設定",
                    "Log", "ログ",
                    "Light", "ライト",
                    "Dark", "ダーク",
                    "System", "システム",
                    "Paste YouTube URL here", "YouTube URL をここに貼り付け",
                    "Paste", "貼り付け",
                    "Get video", "動画を取得",
                    "Queue", "キュー",
                    "No downloads queued", "キューにダウンロードはありません",
                    "Start All", "すべて開始",
                    "Cancel All", "すべてキャンセル",
                    "Delete Completed", "完了を削除",
                    "Retry Failed", "失敗を再試行",
                    "Back", "戻る",
                    "Forward", "進む",
                    "Go", "移動",
                    "Home", "ホーム",
                    "Refresh", "更新",
                    "Search library", "ライブラリを検索",
                    "Play", "再生",
                    "Title", "タイトル",
                    "Type", "種類",
                    "Added", "追加日",
                    "Add to Queue", "キューに追加",
                    "Delete", "削除",
                    "View", "表示",
                    "Tiles", "タイル",
                    "Details", "詳細",
                    "Previous", "前へ",
                    "Next", "次へ",
                    "Per page", "ページごと",
                    "Download folder", "ダウンロード フォルダー",
                    "Browse", "参照",
                    "Browser", "ブラウザー",
                    "Default website", "既定のサイト",
                    "Save", "保存",
                    "Network and identity", "ネットワークと認証",
                    "Use proxy", "プロキシを使用",
                    "Test", "テスト",
                    "Website", "Web サイト",
                    "Username", "ユーザー名",
                    "Password", "パスワード",
                    "Add", "追加",
                    "Cookies", "Cookie",
                    "Select", "選択",
                    "Clear", "クリア",
                    "My Downloads", "マイ ダウンロード",
                    "Ready", "準備完了",
                    "App initialized successfully", "アプリの初期化が完了しました",
                    "{0} item(s)", "{0} 件",
                    "{0} item(s) - page {1} of {2}", "{0} 件 - {1}/{2} ページ"),

                ["ko"] = Map(
                    "Professional video downloads", "전문 비디오 다운로드",
                    "Language", "언어",
                    "Minimize", "최소화",
                    "Maximize", "최대화",
                    "Restore Down", "복원",
                    "Close", "닫기",
                    "Downloads", "다운로드",
                    "Search", "검색",
                    "Library", "라이브러리",
                    "Settings", "설정",
                    "Log", "로그",
                    "Light", "라이트",
                    "Dark", "다크",
                    "System", "시스템",
                    "Paste YouTube URL here", "여기에 YouTube URL 붙여넣기",
                    "Paste", "붙여넣기",
                    "Get video", "비디오 가져오기",
                    "Queue", "대기열",
                    "No downloads queued", "대기 중인 다운로드 없음",
                    "Start All", "모두 시작",
                    "Cancel All", "모두 취소",
                    "Delete Completed", "완료 항목 삭제",
                    "Retry Failed", "실패 재시도",
                    "Back", "뒤로",
                    "Forward", "앞으로",
                    "Go", "이동",
                    "Home", "홈",
                    "Refresh", "새로 고침",
                    "Search library", "라이브러리 검색",
                    "Play", "재생",
                    "Title", "제목",
                    "Type", "유형",
                    "Added", "추가됨",
                    "Add to Queue", "대기열에 추가",
                    "Delete", "삭제",
                    "View", "보기",
                    "Tiles", "타일",
                    "Details", "자세히",
                    "Previous", "이전",
                    "Next", "다음",
                    "Per page", "페이지당",
                    "Download folder", "다운로드 폴더",
                    "Browse", "찾아보기",
                    "Browser", "브라우저",
                    "Default website", "기본 웹사이트",
                    "Save", "저장",
                    "Network and identity", "네트워크 및 ID",
                    "Use proxy", "프록시 사용",
                    "Test", "테스트",
                    "Website", "웹사이트",
                    "Username", "사용자 이름",
                    "Password", "비밀번호",
                    "Add", "추가",
                    "Cookies", "쿠키",
                    "Select", "선택",
                    "Clear", "지우기",
                    "My Downloads", "내 다운로드",
                    "Ready", "준비됨",
                    "App initialized successfully", "앱이 성공적으로 초기화됨",
                    "{0} item(s)", "{0}개 항목",
                    "{0} item(s) - page {1} of {2}", "{0}개 항목 - {1}/{2}페이지"),

                ["ru"] = Map(
                    "Professional video downloads", "Профессиональная загрузка видео",
                    "Language", "Язык",
                    "Minimize", "Свернуть",
                    "Maximize", "Развернуть",
                    "Restore Down", "Восстановить",
                    "Close", "Закрыть",
                    "Downloads", "Загрузки",
                    "Search", "Поиск",
                    "Library", "Библиотека",
                    "Settings", "Настройки",
                    "Log", "Журнал",
                    "Light", "Светлая",
                    "Dark", "Темная",
                    "System", "Система",
                    "Paste YouTube URL here", "Вставьте URL YouTube здесь",
                    "Paste", "Вставить",
                    "Get video", "Получить видео",
                    "Queue", "Очередь",
                    "No downloads queued", "Нет загрузок в очереди",
                    "Start All", "Запустить все",
                    "Cancel All", "Отменить все",
                    "Delete Completed", "Удалить завершенные",
                    "Retry Failed", "Повторить ошибки",
                    "Back", "Назад",
                    "Forward", "Вперед",
                    "Go", "Перейти",
                    "Home", "Домой",
                    "Refresh", "Обновить",
                    "Search library", "Поиск в библиотеке",
                    "Play", "Воспроизвести",
                    "Title", "Название",
                    "Type", "Тип",
                    "Added", "Добавлено",
                    "Add to Queue", "Добавить в очередь",
                    "Delete", "Удалить",
                    "View", "Вид",
                    "Tiles", "Плитки",
                    "Details", "Подробно",
                    "Previous", "Назад",
                    "Next", "Далее",
                    "Per page", "На странице",
                    "Download folder", "Папка загрузок",
                    "Browse", "Обзор",
                    "Browser", "Браузер",
                    "Default website", "Сайт по умолчанию",
                    "Save", "Сохранить",
                    "Network and identity", "Сеть и учетные данные",
                    "Use proxy", "Использовать прокси",
                    "Test", "Тест",
                    "Website", "Сайт",
                    "Username", "Имя пользователя",
                    "Password", "Пароль",
                    "Add", "Добавить",
                    "Cookies", "Cookies",
                    "Select", "Выбрать",
                    "Clear", "Очистить",
                    "My Downloads", "Мои загрузки",
                    "Ready", "Готово",
                    "App initialized successfully", "Приложение успешно запущено",
                    "{0} item(s)", "{0} элемент(ов)",
                    "{0} item(s) - page {1} of {2}", "{0} элемент(ов) - страница {1} из {2}"),

                ["ar"] = Map(
                    "Professional video downloads", "تنزيلات فيديو احترافية",
                    "Language", "اللغة",
                    "Minimize", "تصغير",
                    "Maximize", "تكبير",
                    "Restore Down", "استعادة",
                    "Close", "إغلاق",
                    "Downloads", "التنزيلات",
                    "Search", "بحث",
                    "Library", "المكتبة",
                    "Settings", "الإعدادات",
                    "Log", "السجل",
                    "Light", "فاتح",
                    "Dark", "داكن",
                    "System", "النظام",
                    "Paste YouTube URL here", "الصق رابط YouTube هنا",
                    "Paste", "لصق",
                    "Get video", "جلب الفيديو",
                    "Queue", "قائمة الانتظار",
                    "No downloads queued", "لا توجد تنزيلات في الانتظار",
                    "Start All", "بدء الكل",
                    "Cancel All", "إلغاء الكل",
                    "Delete Completed", "حذف المكتملة",
                    "Retry Failed", "إعادة محاولة الفاشلة",
                    "Back", "رجوع",
                    "Forward", "إلى الأمام",
                    "Go", "انتقال",
                    "Home", "الرئيسية",
                    "Refresh", "تحديث",
                    "Search library", "بحث في المكتبة",
                    "Play", "تشغيل",
                    "Title", "العنوان",
                    "Type", "النوع",
                    "Added", "تاريخ الإضافة",
                    "Add to Queue", "إضافة إلى الانتظار",
                    "Delete", "حذف",
                    "View", "عرض",
                    "Tiles", "مربعات",
                    "Details", "تفاصيل",
                    "Previous", "السابق",
                    "Next", "التالي",
                    "Per page", "لكل صفحة",
                    "Download folder", "مجلد التنزيل",
                    "Browse", "استعراض",
                    "Browser", "المتصفح",
                    "Default website", "الموقع الافتراضي",
                    "Save", "حفظ",
                    "Network and identity", "الشبكة والهوية",
                    "Use proxy", "استخدام وكيل",
                    "Test", "اختبار",
                    "Website", "الموقع",
                    "Username", "اسم المستخدم",
                    "Password", "كلمة المرور",
                    "Add", "إضافة",
                    "Cookies", "ملفات تعريف الارتباط",
                    "Select", "اختيار",
                    "Clear", "مسح",
                    "My Downloads", "تنزيلاتي",
                    "Ready", "جاهز",
                    "App initialized successfully", "تم تشغيل التطبيق بنجاح",
                    "{0} item(s)", "{0} عنصر",
                    "{0} item(s) - page {1} of {2}", "{0} عنصر - الصفحة {1} من {2}")
            };

        /// <summary>
        /// Union of the English keys from every table, built once after Translations so that
        /// HasTranslation is a single hash lookup instead of a scan. A key present in several
        /// tables appears once. The set is computed at type initialization, and nothing in this
        /// class adds to the tables afterwards, so it stays in step with them.
        /// </summary>
        private static readonly HashSet<string> TranslationKeys =
            new HashSet<string>(Translations.Values.SelectMany(dictionary => dictionary.Keys), StringComparer.Ordinal);
    }
}
