/*
 * Holds the plug-in's user-facing text in English and Chinese, plus the embedded image resource
 * names and one package file name. Each text entry is an MLStr that stores both languages and
 * becomes a plain string through an implicit conversion. That conversion reads the static
 * UILanguage at the moment it happens. UILanguage is fixed by the static constructor from
 * AppRevit.IsChinese, so every conversion after type initialization returns the same language. The
 * image and package names are ordinary strings and are the same in both languages.
 */
namespace BIM.CyteTra
{
    /// <summary>
    /// Because the class is static, every entry is created on first use of the class. Field
    /// initializers run in textual order, and the static constructor body runs only after all of
    /// them have finished.
    /// </summary>
    public static class StringRes
    {
        /// <summary>
        /// Pairs an English and a Chinese string. Being a struct, default(MLStr) has both fields
        /// null and converts to null in either language. Only the constructor applies the English
        /// fallback.
        /// </summary>
        public struct MLStr
        {
            /// <summary>
            /// Returned for every UILanguage value other than Chinese.
            /// </summary>
            private string value_eng;
            /// <summary>
            /// Never null when built through the constructor with a non-null English text, because
            /// of the fallback there.
            /// </summary>
            private string value_chs;
            /// <summary>
            /// The text is chosen each time the value is converted, not when it is constructed. An
            /// MLStr created before the language is set still gives the current language whenever
            /// it becomes a string. For example, assigning SaveButtonText to a string gives the
            /// Chinese text when UILanguage is Chinese, and the English text in every other case.
            /// </summary>
            public static implicit operator string(MLStr text)
            {
                // This is the only test made. English, and any value added to the enum later, fall
                // through to the English text.
                if (StringRes.UILanguage == UILanguageType.Chinese)
                {
                    return text.value_chs;
                }
                else
                {
                    return text.value_eng;
                }
            }

            /// <summary>
            /// When chs is omitted or null, the English text serves both languages. For example,
            /// DefaultFileExt is built from ".d5a" alone, so it converts to ".d5a" under Chinese as
            /// well.
            /// </summary>
            public MLStr(string eng, string chs = null)
            {
                this.value_eng = eng;
                // The ?? operator replaces only null. A non-null Chinese argument is stored
                // exactly as given.
                this.value_chs = chs ?? eng;
            }
        }
        /// <summary>
        /// The conversion tests only for Chinese, so English here simply names the other branch.
        /// </summary>
        public enum UILanguageType
        {
            Chinese,
            English
        };
        /// <summary>
        /// The English initializer runs first, and the static constructor body always overwrites it
        /// afterwards. All the field initializers below run in between. Any of them that converted
        /// an MLStr to string would therefore see English. The entries avoid this because each one
        /// stores both texts and picks only later. The private setter leaves the static constructor
        /// as the only writer in this class.
        /// </summary>
        public static UILanguageType UILanguage { get; private set; } = UILanguageType.English;

        /// <summary>
        /// Runs once, before the first access to any member of the class. It fixes the language for
        /// the lifetime of the loaded type, and AppRevit.IsChinese is checked only here.
        /// </summary>
        static StringRes()
        {
            // The result of this single check decides every later conversion. Changing the host
            // language afterwards has no effect on the texts here.
            if (AppRevit.IsChinese)
            {
                UILanguage = UILanguageType.Chinese;
            }
            else
            {
                UILanguage = UILanguageType.English;
            }
        }
        /// <summary>
        /// The entries are readonly fields, so none can be reassigned after initialization. Reading
        /// one copies the struct, and the text is picked only when the copy is converted.
        /// </summary>
        public static readonly MLStr RevitPanelTitle = new MLStr("MELVONIA Render", "D5渲染器");
        public static readonly MLStr DebugBoxTitle = new MLStr("Debug", "调试");
        public static readonly MLStr ErrorBoxTitle = new MLStr("MELVONIA Sync Error!", "MELVONIA 同步出现错误！");
        /// <summary>
        /// Built from English alone, so the extension is identical in both languages through the
        /// constructor fallback.
        /// </summary>
        public static readonly MLStr DefaultFileExt = new MLStr(".d5a");
        /// <summary>
        /// A file dialog filter made of description|pattern pairs separated by vertical bars. There
        /// are two pairs, .d5a files and all files. Chinese falls back to this same text, so the
        /// bar layout is identical in both languages.
        /// </summary>
        public static readonly MLStr SaveDialogFileFilter = new MLStr("d5a files (*.d5a)|*.d5a|All files (*.*)|*.*");
        public static readonly MLStr FileNotSavedText = new MLStr("D5A File was not saved.", "D5A文件没有被保存。");
        public static readonly MLStr UnknownErrorText = new MLStr("Occur an unknown error, the application will be terminated.", "发生了未知的错误，D5插件停止工作。");
        public static readonly MLStr ReadOnlyFileWarn = new MLStr("File is ReadOnly.", "这个文件是只读的，无法覆盖。");
        public static readonly MLStr IOErrorText = new MLStr("Occur an IO error, the application will be terminated.", "发生了未知的I/O错误，D5插件停止工作。");
        public static readonly MLStr NoSolidWarn = new MLStr("There is no solid in this project.", "这个文档里没有Solid类型。");
        public static readonly MLStr SaveFileFailedText = new MLStr("Save d5a File has failed.", "保存D5A文件失败了。");
        public static readonly MLStr SecurityExceptionText = new MLStr("Make sure you have the required permission to read or write files.", "请确保你有读写这个文件的权限。");
        public static readonly MLStr NormalBoxTitle = new MLStr("MELVONIA Sync", "MELVONIA 同步");
        public static readonly MLStr ProjectPositionWarn = new MLStr("All linked models must use the same Project Location Position as the host model!", "出现了文件路径问题的错误。");
        public static readonly MLStr FailedToConnectFileServer = new MLStr("Failed to connect to file server!", "连接文件服务器失败！");
        public static readonly MLStr ShellErrorText = new MLStr("Unknown Error In Shell!", "壳DLL中发生了未知的错误！");
        public static readonly MLStr LoggerStartFailureText = new MLStr("Failed to start the logger!", "日志系统启动失败！");
        /// <summary>
        /// The {3D} braces are literal text here. This string is not interpolated, unlike the
        /// window titles further down.
        /// </summary>
        public static readonly MLStr MissingDefault3DView = new MLStr("A default 3D view (named {3D}) must exist before running this command!", "项目文件中必须有名为 {3D} 的默认3D视图才能导出！");
        public static readonly MLStr ViewIsNot3DView = new MLStr("3D View Not Found: If You Just Renamed Current 3D View, Please Double-Click The View Name In Project Browser.", "没有找到三维视图：请尝试在项目浏览器中双击当前视图的名字");
        public static readonly MLStr No3DViewFound = new MLStr("Please create at Least one 3D View!", "未找到默认3D视图");
        /// <summary>
        /// Both texts end with an ellipsis, marking an operation still in progress.
        /// </summary>
        public static readonly MLStr LinkingToFile = new MLStr("Linking to MELVONIA Render...", "正在导出到D5渲染器...");

        // 窗口
        public static readonly MLStr SaveButtonText = new MLStr("Save", "保存");
        /// <summary>
        /// Interpolated strings are evaluated when the field is initialized.
        /// PluginVersion.CurrentVersion is therefore read once per title, during type
        /// initialization, and that read first runs any initialization PluginVersion itself needs.
        /// A later change to the version value would not appear in these titles.
        /// </summary>
        public static readonly MLStr BetaFormTitle = new MLStr($"MELVONIA Sync {PluginVersion.CurrentVersion} - Orin Secret Tools", $"MELVONIA 同步 {PluginVersion.CurrentVersion} - 奥林秘密工具");
        public static readonly MLStr SyncFormTitle = new MLStr($"MELVONIA Sync {PluginVersion.CurrentVersion} - Sync", $"MELVONIA 同步 {PluginVersion.CurrentVersion} - 同步");
        public static readonly MLStr SettingFormTitle = new MLStr($"MELVONIA Sync {PluginVersion.CurrentVersion} - Settings", $"MELVONIA 同步 {PluginVersion.CurrentVersion} - 设置");
        public static readonly MLStr ExportFormTitle = new MLStr($"MELVONIA Sync {PluginVersion.CurrentVersion} - Export", $"MELVONIA 同步 {PluginVersion.CurrentVersion} - 导出");
        /// <summary>
        /// Same title pattern: the product name, the version captured at initialization, then a
        /// per-window suffix.
        /// </summary>
        public static readonly MLStr ExportSeparatedFormTitle = new MLStr($"MELVONIA Sync {PluginVersion.CurrentVersion} - Export Separated", $"MELVONIA 同步 {PluginVersion.CurrentVersion} - 出口分离");
        public static readonly MLStr WarningFormTitle = new MLStr($"MELVONIA Sync {PluginVersion.CurrentVersion} - Notice", $"MELVONIA 同步 {PluginVersion.CurrentVersion} - 注意");
        public static readonly MLStr UpdateFormTitle = new MLStr($"MELVONIA Sync {PluginVersion.CurrentVersion} - New Version", $"MELVONIA 同步 {PluginVersion.CurrentVersion} - 新版本");
        public static readonly MLStr SyncProgressTitle = new MLStr("Sync Progress", "正在同步");
        public static readonly MLStr ExportProgressTitle = new MLStr("Export Progress", "正在导出");
        public static readonly MLStr SettingFormExcludeLabelText = new MLStr("Export Categories", "请选择导出的类别");
        public static readonly MLStr SettingFormFurnitureCheckText = new MLStr("Furniture", "家具");
        public static readonly MLStr SettingFormSaveButtonText = new MLStr("Save", "保存");
        public static readonly MLStr ExportFormSaveButtonText = new MLStr("Export", "导出");
        public static readonly MLStr SettingFormCancelButtonText = new MLStr("Cancel", "取消");
        public static readonly MLStr SettingSelectAllText = new MLStr("Select All", "全选");
        public static readonly MLStr SettingDeselectAllText = new MLStr("Deselect All", "全不选");
        public static readonly MLStr SettingExportSelectedText = new MLStr("Export Selection Only", "导出选中的对象");
        public static readonly MLStr ExportFormExportLabelText = new MLStr("Export", "导出选项");
        public static readonly MLStr ExportFormExportButtonText = new MLStr("Export", "导出");
        public static readonly MLStr WarnFormOkButtonText = new MLStr("OK", "确定");
        public static readonly MLStr UpdateFormUpdateButtonText = new MLStr("Download Update", "下载更新");
        /// <summary>
        /// A download address chosen per language, so Chinese and English users get different sites
        /// from the same field.
        /// </summary>
        public static readonly MLStr UpdateLink = new MLStr("https://www.vendor.example/download", "https://cn.vendor.example/download");
        public static readonly MLStr UpdateFormCancelButtonText = new MLStr("Remind Me Later", "以后提醒我");
        public static readonly MLStr SyncFormSyncButtonText = new MLStr("Sync", "同步");

        /// <summary>
        /// The ConnRet entries give one message for each connection outcome. Both languages are
        /// picked through the same conversion as every other entry.
        /// </summary>
        public static readonly MLStr ConnRetNotInstalled = new MLStr("Please select the installation folder of MELVONIA Render or retry after update MELVONIA Render to the lastest version", "请选择D5渲染器安装目录，或升级D5渲染器至最新版后重新选择");
        public static readonly MLStr ConnRetNotInstalledSelect = new MLStr("Please install the latest version of MELVONIA Render,or select installation folder if it has been installed", "请安装最新版本D5渲染器，如已安装最新版请手动选择安装目录");
        public static readonly MLStr ConnRetNotOpen = new MLStr("Please create or open a project with MELVONIA Render", "请打开或新建D5项目");
        public static readonly MLStr ConnRetD5IsRendering = new MLStr("Please retry after exit rendering mode in MELVONIA", "请在D5中退出渲染模式后重试");
        /// <summary>
        /// The English text ends with a trailing space, which is kept as part of the string.
        /// </summary>
        public static readonly MLStr ConnRetIsUpdating = new MLStr("Please retry after MELVONIA Render finishes updating ", "请等待D5渲染器更新完成后重试");
        public static readonly MLStr ConnRetNotSaved = new MLStr("Please save current file and retry", "请保存当前文件后重试");
        public static readonly MLStr ConnRetUserCancel = new MLStr("User has cancelled the operation", "用户已取消联动");
        public static readonly MLStr ConnRetUnknownError = new MLStr("Please launch MELVONIA Render manually then sync again", "请先启动D5渲染器到欢迎页后重新联动。");
        public static readonly MLStr BadD5Status = new MLStr("Please wait for MELVONIA to respond", "请等待D5响应");
        /// <summary>
        /// The required host version is written into both texts as fixed wording. It is not built
        /// from PluginVersion, unlike the window titles.
        /// </summary>
        public static readonly MLStr BadRevit2018Version = new MLStr("Please update to Revit 2018.3", "请更新到 Revit 2018.3及以上版本");
        public static readonly MLStr BadD5Version = new MLStr("Please update MELVONIA Render, then try again!", "请更新 MELVONIA 渲染，然后重试！");

        public static readonly MLStr UpdateCannotConnectDatabase = new MLStr("Failed to connect to update database!", "连接更新服务器失败！");
        public static readonly MLStr NoSelectionFound = new MLStr("No selection found.", "没有找到选择的对象。");
        public static readonly MLStr RevitTabName = new MLStr("MELVONIA Render", "D5渲染器");
        public static readonly MLStr NewVersionText = new MLStr("NEW VERSION", "新版本");
        public static readonly MLStr CurrentVersionText = new MLStr("Current Version", "当前版本");
        public static readonly MLStr NoNetWorkWhenDownload = new MLStr("Network Not Available", "网络连接不可用");
        public static readonly MLStr SearchText = new MLStr("Search...", "搜索...");
        public static readonly MLStr LogoButtonText = new MLStr("MELVONIA Render", "D5渲染器");
        public static readonly MLStr ExcludeCategoryLabelText = new MLStr("Select Categories To Be Separated:", "选择要分离的类别:");
        public static readonly MLStr FailedToInitWpfWindow = new MLStr("Internal Error: Window Cannot Be Opened!", "内部错误：无法打开窗口");
        public static readonly MLStr UpdateDownloadfinished = new MLStr("Download finished, please restart Revit.", "下载完成，请重启Revit.");

        public static readonly MLStr RecordButtonText = new MLStr("Start MELVONIA Render", "启动D5渲染器");
        public static readonly MLStr CameraOnButtonText = new MLStr("Sync View On", "视角同步");
        public static readonly MLStr CameraOffButtonText = new MLStr("Sync View Off", "视角不同步");
        public static readonly MLStr SceneListButtonText = new MLStr("Sync Cameras", "同步相机");
        public static readonly MLStr ActiveViewIsNot3DView = new MLStr("Please Switch To A 3D View", "请在三维视图中进行同步");
        public static readonly MLStr SyncSceneListToggleText = new MLStr("Sync Cameras to MELVONIA Scenes", "将相机同步到 MELVONIA 场景");
        public static readonly MLStr GroupByAssetToggleText = new MLStr("Group Materials By Assets", "按模型资产区分材质");
        public static readonly MLStr CaptureColorFiltersToggleText = new MLStr("Capture Color Filters", "捕获颜色过滤器");
        public static readonly MLStr ConsistentColorsToggleText = new MLStr("Use Consistent Colors", "使用一致的颜色");
        public static readonly MLStr SyncViewToggleText = new MLStr("Sync Current View When Sync Model", "更新模型同步当前视角");
        public static readonly MLStr BaseTypeToggleText = new MLStr("Use Survey Point", "使用测量点");
        public static readonly MLStr NotInPerspectiveView = new MLStr("Please switch to perspective view and retry", "请切换到透视图并重试");
        public static readonly MLStr ViewCannotBePerspective = new MLStr("Active 3D view cannot be perspective", "当前3D视图无法切换到透视视角");
        /// <summary>
        /// Help address chosen per language, in the same way as UpdateLink.
        /// </summary>
        public static readonly MLStr HelpPageURL = new MLStr("https://forum.vendor.example/t/workflow-converter-revit/2738", "https://cn.docs.vendor.example/workflow/rendering-revit/instruction");

        /// <summary>
        /// Both texts end with a separator: a colon and space in English, a full-width colon in
        /// Chinese. Text appended directly to either one reads as a label followed by its value.
        /// </summary>
        public static readonly MLStr SyncProgLabelText = new MLStr("Processing: ", "正在处理：");
        public static readonly MLStr SyncProgLabelTextLoad = new MLStr("Loading...", "加载中...");
        public static readonly MLStr LoadingPredefinedAssets = new MLStr("Loading Predefined Assets", "加载内建材质库");
        /// <summary>
        /// A progress label with no trailing separator, unlike the Processing text above.
        /// </summary>
        public static readonly MLStr RemovingDeletedElements = new MLStr("Removing Deleted Elements", "正在删除元素");
        public static readonly MLStr WarningFormSelectButtonText = new MLStr("Select Path", "选择路径");
        public static readonly MLStr WarningFormCancelButtonText = new MLStr("Cancel", "取消");
        public static readonly MLStr RefinedMeshLabelText = new MLStr("Export Smoothness", "曲面平滑度");
        public static readonly MLStr RefinedMeshLabelWarning = new MLStr("It is not recommended to use highest value", "不建议使用最高值");
        public static readonly MLStr CannotChangeInsertionPointWhenLinkOn = new MLStr("Please stop sync first!", "请先停止同步！");
        public static readonly MLStr DeleteExportTemporaryFilesFailed = new MLStr("Failed to delete temporary files, please remove them yourself in the directory of your exported d5a!", "临时文件删除失败，请在导出文件目录下手动删除！");
        public static readonly MLStr PleaseSaveProjectBeforeSync = new MLStr("Please save the project before sync", "请在同步之前保存项目");
        public static readonly MLStr PleaseSaveFamilyBeforeSync = new MLStr("Please save the family before sync", "请在同步之前保存族");
        public static readonly MLStr DisabledDueTemporaryHideIsolate = new MLStr("Sync disabled due to temporary hide isolate mode", "由于临时隐藏隔离模式而禁用同步");

        // Beta functions
        public static readonly MLStr PointLights = new MLStr("Sync Point Lights", "同步点光源");
        public static readonly MLStr SpotLights = new MLStr("Sync Spot Lights", "同步聚光灯");
        public static readonly MLStr LineLights = new MLStr("Sync Line Lights", "同步线灯");
        public static readonly MLStr RectangularLights = new MLStr("Sync Rectangular Lights", "同步矩形灯");
        public static readonly MLStr BetaToolsActivated = new MLStr("Orin Secret Tools Activated", "奥林秘密工具已激活");
        public static readonly MLStr BetaToolsDeActivated = new MLStr("Orin Secret Tools Deactivated", "奥林秘密工具已停用");
        public static readonly MLStr AllLightExport = new MLStr("Export All Light Types", "导出所有灯光类型");
        public static readonly MLStr SelectedLightExport = new MLStr("Export Selected Light Types", "导出选定的灯光类型");
        public static readonly MLStr SelectedFamilyInstancesExport = new MLStr("Export Selected Family Instances", "导出选定的系列实例");
        public static readonly MLStr SelectedFamilyTypeExport = new MLStr("Export Selected Family Types", "导出选定的族类型");
        public static readonly MLStr SelectedCategoryExport = new MLStr("Export Selected Categories", "导出选定类别");
        public static readonly MLStr AdjustRotation = new MLStr("Adjust Rotation", "调整旋转");
        public static readonly MLStr Randomization = new MLStr("Randomization", "随机化");
        public static readonly MLStr RandomizeSize = new MLStr("Randomize Size", "随机大小");
        public static readonly MLStr RandomizeRotation = new MLStr("Randomize Rotation", "随机旋转");
        /// <summary>
        /// The English text includes a notice that scene materials are reset, and the Chinese text
        /// carries the same notice.
        /// </summary>
        public static readonly MLStr UseMateriaLV2 = new MLStr("Use Material V2 (Resets Scene Materials)", "使用材质 V2（重置场景材质）");
        public static readonly MLStr NoFamilySelected = new MLStr("No Family Selected", "未选择族");
        public static readonly MLStr NoLightSelected = new MLStr("No Lighting Fixture Family Selected", "未选择灯具系列");
        public static readonly MLStr PhaseDifferenceNotice = new MLStr("Phase or Phase Filter Has Changed, Proceed ?", "阶段或阶段过滤器已更改，继续吗?");
        /// <summary>
        /// Yes and No are built like every other entry, so a dialog that uses them gets answers in
        /// the same language as its question.
        /// </summary>
        public static readonly MLStr Yes = new MLStr("Yes", "是的");
        public static readonly MLStr No = new MLStr("No", "不");
        /// <summary>
        /// Despite the key in its name, this entry behaves like the others. The text it returns
        /// depends only on UILanguage.
        /// </summary>
        public static readonly MLStr LightDefParameterKey = new MLStr("Light Source Definition (family)", "光源定义(族)");
        public static readonly MLStr SpotFieldAngle = new MLStr("Spot Field Angle", "聚光灯光场角");
        /// <summary>
        /// From here to RectanglePhotometricWeb, sixteen entries cover every pairing of four shapes
        /// with four distributions. The shapes are point, line, rectangle and circle; the
        /// distributions are spot, spherical, hemispherical and photometric web. Each name joins
        /// its shape and distribution with a plus sign, in both languages.
        /// </summary>
        public static readonly MLStr PointSpot = new MLStr("Point+Spot", "点+聚光灯");
        public static readonly MLStr PointPhotometricWeb = new MLStr("Point+Photometric Web", "点+光域网");
        public static readonly MLStr LineSpot = new MLStr("Line+Spot", "线+聚光灯");
        public static readonly MLStr RectangleSpot = new MLStr("Rectangle+Spot", "矩形+聚光灯");
        public static readonly MLStr CircleSpot = new MLStr("Circle+Spot", "圆形+聚光灯");
        public static readonly MLStr CirclePhotometricWeb = new MLStr("Circle+Photometric Web", "圆形+光域网");
        public static readonly MLStr PointSpherical = new MLStr("Point+Spherical", "点+球形");
        public static readonly MLStr PointHemiSpherical = new MLStr("Point+HemiSpherical", "点+半球形");
        public static readonly MLStr CircleSpherical = new MLStr("Circle+Spherical", "圆形+球形");
        public static readonly MLStr CircleHemiSpherical = new MLStr("Circle+HemiSpherical", "圆形+半球形");
        public static readonly MLStr LineSpherical = new MLStr("Line+Spherical", "线+球形");
        public static readonly MLStr LineHemiSpherical = new MLStr("Line+HemiSpherical", "线+半球形");
        public static readonly MLStr LinePhotometricWeb = new MLStr("Line+Photometric Web", "线+光域网");
        public static readonly MLStr RectangleSpherical = new MLStr("Rectangle+Spherical", "矩形+球形");
        public static readonly MLStr RectangleHemiSpherical = new MLStr("Rectangle+HemiSpherical", "矩形+半球形");
        public static readonly MLStr RectanglePhotometricWeb = new MLStr("Rectangle+Photometric Web", "矩形+光域网");

        // Buttons
        public static readonly MLStr HelpButtonText = new MLStr("Help", "帮助");
        public static readonly MLStr StartD5ButtonText = new MLStr("Start MELVONIA", "启动 MELVONIA");
        public static readonly MLStr StopD5ButtonText = new MLStr("Stop MELVONIA", "停止 MELVONIA");
        public static readonly MLStr SyncButtonText = new MLStr("Sync Model", "同步模型");
        public static readonly MLStr SyncLinksButtonText = new MLStr("Sync Links", "同步链接");
        /// <summary>
        /// ViewOn and ViewOff are separate entries, one caption for each state of the camera
        /// toggle.
        /// </summary>
        public static readonly MLStr ViewOnButtonText = new MLStr("Camera On", "相机开启");
        public static readonly MLStr ViewOffButtonText = new MLStr("Camera Off", "相机关闭");
        public static readonly MLStr SendScenesButtonText = new MLStr("Sync Cameras", "同步相机");
        public static readonly MLStr SyncLightButtonText = new MLStr("Sync Lights", "同步灯光");
        public static readonly MLStr SettingButtonText = new MLStr("Settings", "设置");
        public static readonly MLStr ExportButtonText = new MLStr("Export", "导出");
        /// <summary>
        /// The caption is only the word Separated; the tooltip and the form title give the fuller
        /// wording.
        /// </summary>
        public static readonly MLStr ExportSeparatedButtonText = new MLStr("Separated", "分开的");
        public static readonly MLStr ExportBetaButtonText = new MLStr("Beta Export", "测试版导出");
        // Tooltips
        public static readonly MLStr HelpButtonTooltip = new MLStr("Open Tutorial", "打开教程");
        public static readonly MLStr StartD5ButtonTooltip = new MLStr("Start MELVONIA Render and construct connection", "启动D5渲染器建立连接");
        public static readonly MLStr StopD5ButtonTooltip = new MLStr("Stop connection with MELVONIA Render", "停止与D5渲染器关联");
        public static readonly MLStr SyncButtonTooltip = new MLStr("Sync model and material", "同步模型和材质");
        public static readonly MLStr SyncLinksButtonTooltip = new MLStr("Sync linked Revit models and materials", "同步链接的 Revit 模型和材料");
        public static readonly MLStr ViewOnButtonTooltip = new MLStr("Start camera sync with current view", "使用当前视图启动相机同步");
        public static readonly MLStr ViewOffButtonTooltip = new MLStr("Stop camera sync with current view", "停止相机与当前视图同步");
        public static readonly MLStr SendScenesButtonTooltip = new MLStr("Sync cameras to MELVONIA scenes", "将相机同步到 MELVONIA 场景");
        public static readonly MLStr SyncLightButtonTooltip = new MLStr("Sync lights to MELVONIA lights", "将灯光同步到 MELVONIA 灯光");
        public static readonly MLStr SettingButtonTooltip = new MLStr("Settings of sync", "同步设置");
        /// <summary>
        /// The extension appears inside the text itself, not taken from DefaultFileExt.
        /// </summary>
        public static readonly MLStr ExportButtonTooltip = new MLStr("Export .d5a file", "导出.d5a文件");
        public static readonly MLStr ExportSeparatedButtonTooltip = new MLStr("Separated .d5a file", "分离的 .d5a 文件");
        public static readonly MLStr ExportBetaButtonTooltip = new MLStr("Beta Export Options", "Beta 导出选项");
        // Images
        public static readonly string HelpButtonImage = "BIM.CyteTra.Resources.ic_logo.png";
        public static readonly string StartD5ButtonImage = "BIM.CyteTra.Resources.ic_start_regular.png";
        public static readonly string StopD5ButtonImage = "BIM.CyteTra.Resources.ic_stop_regular.png";
        public static readonly string SyncButtonImage = "BIM.CyteTra.Resources.ic_sync_regular.png";
        public static readonly string SyncLinkButtonImage = "BIM.CyteTra.Resources.ic_synclink_regular.png";
        public static readonly string ViewOnButtonImage = "BIM.CyteTra.Resources.ic_connect_regular.png";
        /// <summary>
        /// Paired with ViewOnButtonImage, one image for each state of the camera toggle.
        /// </summary>
        public static readonly string ViewOffButtonImage = "BIM.CyteTra.Resources.ic_unconnect_regular.png";
        public static readonly string SendSceneButtonImage = "BIM.CyteTra.Resources.ic_sence_regular.png";
        public static readonly string SyncLightButtonImage = "BIM.CyteTra.Resources.ic_light_regular.png";
        public static readonly string SettingButtonImage = "BIM.CyteTra.Resources.ic_set_regular.png";
        public static readonly string ExportButtonImage = "BIM.CyteTra.Resources.ic_export_regular.png";
        public static readonly string ExportSeparatedButtonImage = "BIM.CyteTra.Resources.ic_exportSeparated_regular.png";
        public static readonly string ExportBetaButtonImage = "BIM.CyteTra.Resources.ic_exportBeta_regular.png";
        /// <summary>
        /// Not a resource path but a bare file name with no namespace prefix, unlike the image
        /// entries around it.
        /// </summary>
        public static readonly string UpdatePackName = "d5_update_temp.zip";
        public static readonly string FormLogoImage = "BIM.CyteTra.Resources.ic_logo_32.png";
        /// <summary>
        /// The last image entry, in the same resource-name form as the button images above.
        /// </summary>
        public static readonly string SyncImage = "BIM.CyteTra.Resources.img_1.png";
    }
}
