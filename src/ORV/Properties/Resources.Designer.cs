namespace ORV.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ORV.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentCulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос: включение критерия &apos;In Results only&apos;.
        /// </summary>
        public static string ApplyRowMsg {
            get {
                return ResourceManager.GetString("ApplyRowMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет о поломках.
        /// </summary>
        public static string BrokenReport {
            get {
                return ResourceManager.GetString("BrokenReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Метод оптимизации: Заключительное тестирование.
        /// </summary>
        public static string CurrentOptimizationResults {
            get {
                return ResourceManager.GetString("CurrentOptimizationResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Авто.
        /// </summary>
        public static string DigitFormat_Auto {
            get {
                return ResourceManager.GetString("DigitFormat_Auto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Денежный.
        /// </summary>
        public static string DigitFormat_Curency {
            get {
                return ResourceManager.GetString("DigitFormat_Curency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Процентный.
        /// </summary>
        public static string DigitFormat_Percent {
            get {
                return ResourceManager.GetString("DigitFormat_Percent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Excel не установлен на комьпьютере, выполнение отменено..
        /// </summary>
        public static string ErrorFindComObject {
            get {
                return ResourceManager.GetString("ErrorFindComObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все файлы.
        /// </summary>
        public static string FileFilter_all {
            get {
                return ResourceManager.GetString("FileFilter_all", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на CSV файлы.
        /// </summary>
        public static string FileFilter_csv {
            get {
                return ResourceManager.GetString("FileFilter_csv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет по методу Монте-Карло.
        /// </summary>
        public static string FileFilter_MCReport {
            get {
                return ResourceManager.GetString("FileFilter_MCReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл отчета результатов тестирования.
        /// </summary>
        public static string FileFilter_ors {
            get {
                return ResourceManager.GetString("FileFilter_ors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Portable Network Graphics (PNG).
        /// </summary>
        public static string FileFilter_png {
            get {
                return ResourceManager.GetString("FileFilter_png", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл %1 не загружен.
        /// </summary>
        public static string FileNotLoaded {
            get {
                return ResourceManager.GetString("FileNotLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Метод оптимизации: Генетический алгоритм.
        /// </summary>
        public static string GeneticAlgorithmOptimizationResults {
            get {
                return ResourceManager.GetString("GeneticAlgorithmOptimizationResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно открыть возможно файл отчета несовместим с текущей версией..
        /// </summary>
        public static string IncompatibleDataFile {
            get {
                return ResourceManager.GetString("IncompatibleDataFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Метод оптимизации: Ограничение площади поиска.
        /// </summary>
        public static string LimitAlgorithmOptimizationResults {
            get {
                return ResourceManager.GetString("LimitAlgorithmOptimizationResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Загружен.
        /// </summary>
        public static string LoadedFrom {
            get {
                return ResourceManager.GetString("LoadedFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Включены режимы  Points и Wireframe можно работать только с одним графиком.
        /// </summary>
        public static string MessageGraphHollow {
            get {
                return ResourceManager.GetString("MessageGraphHollow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не выбраны зависимые и независимые переменные для оси OX.
        /// </summary>
        public static string NoXAxisSelectedError {
            get {
                return ResourceManager.GetString("NoXAxisSelectedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не выбраны зависимые и независимые переменные для одной из осей.
        /// </summary>
        public static string NoXorYAxisSelectedError {
            get {
                return ResourceManager.GetString("NoXorYAxisSelectedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не выбраны зависимые и независимые переменные для осей OX и OY.
        /// </summary>
        public static string NoXYAxisSelectedError {
            get {
                return ResourceManager.GetString("NoXYAxisSelectedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Недостаточно памяти для выполнения запрошенной операции.
        /// </summary>
        public static string OutOfMemoty {
            get {
                return ResourceManager.GetString("OutOfMemoty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Число выделенных точек 1.
        /// </summary>
        public static string Oxy_toolTip {
            get {
                return ResourceManager.GetString("Oxy_toolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Каждый прогон, где выбрано что-то одно 5000.
        /// </summary>
        public static string SingleFuncMaxCountViewDescription {
            get {
                return ResourceManager.GetString("SingleFuncMaxCountViewDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обозреватель ORVisualizer.
        /// </summary>
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Независимая переменная (ось OX).
        /// </summary>
        public static string XAxis {
            get {
                return ResourceManager.GetString("XAxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Входная переменная (ось OX).
        /// </summary>
        public static string XAxisInput {
            get {
                return ResourceManager.GetString("XAxisInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Зависимая переменная (ось OY).
        /// </summary>
        public static string YAxis {
            get {
                return ResourceManager.GetString("YAxis", resourceCulture);
            }
        }
    }
}
