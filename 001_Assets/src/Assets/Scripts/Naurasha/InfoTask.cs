
namespace Assets.Scripts.Naurasha {
    /// <summary>
    /// SeriesUnit был введен для корректного нюанса подсчета верных серий в случае, если
    /// после проверок с успешными измерениями запущен инфотаск 
    ///  - инфотаск не срабатывает при верном измерении в режиме "Проверка" (опровергает наличие событие "Верное измерение")
    ///  - инфотаск в режиме обучения опровергает введенный ранее "список прогонов", а именно:
    ///     не дает правильной очистки серии верных измерений в случае неудачного измерения до инфотаска
    ///     
    /// Поэтому этот класс ничего не делает при своей реализации API, только лишь выступает в роли "пробела между измерениями" для задач,
    /// у которых этот класс находится между задачами. 
    /// </summary>
    public class InfoTask : Task {
        protected override int resourceCount => 1;
        /// <summary>
        /// Always reports success and ignores writes, so it never breaks a series of correct runs.
        /// </summary>
        public override bool isSuccessfull { get => true; protected set { } }

        public override void SetUp() {
            base.SetUp();
            sayCallbacks.Add(Resume);
            // Skips the first action so that Resume continues the chain past the opening speech.
            currentActionIndex++;
        }

        public override bool IsTaskRepeatable() { return false; }
    }
}
