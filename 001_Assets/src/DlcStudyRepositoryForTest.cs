/*
 * Wraps an existing DlcStudyRepository and takes its game object name, text asset and id when
 * constructed. It then checks that the repository is set up: the given content checker must match,
 * a text asset must be assigned, and the asset's name must equal the id.
 */
using Assets.Scripts.CL;
using UnityEngine;

public class DlcStudyRepositoryForTest : DlcStudyRepository
{
    private string id;
    private string gameObjectName;

    private DlcStudyRepository _dlcStudyRepository;

    public override string Id => id;

    public DlcStudyRepositoryForTest(DlcStudyRepository dlcStudyRepository)
    {
        _dlcStudyRepository = dlcStudyRepository;
        gameObjectName = dlcStudyRepository.gameObject.name;
        _textAsset = dlcStudyRepository.TextAsset;
        id = dlcStudyRepository.Id;
    }

    /// <summary>
    /// The checks run in order and stop at the first failure, which sets log to a red warning that
    /// names the game object. On success, log is empty and the result is true.
    /// </summary>
    public bool IsSetup(StudyContentChecker studyContentChecker, out string log)
    {
        var result = true;

        if (!_dlcStudyRepository.IsStudyContentCheckerEqualsTo(studyContentChecker))
        {
            log = "<color=red>[WARN] Проверьте настройки ContentLoadController/CL_DLCs/" + gameObjectName + " похоже что studyContentChecker не назначен </color>";
            return false;
        }

        if (_textAsset == null)
        {
            log = "<color=red>[WARN] Проверьте настройки ContentLoadController/CL_DLCs/" + gameObjectName + " похоже что textAsset не назначен </color>";
            return false;
        }

        if (_textAsset.name != Id)
        {
            log = "<color=red>[WARN] Проверьте настройки ContentLoadController/CL_DLCs/" + gameObjectName + " похоже что выбран не тот textAsset name файла и id отлечаются </color>";
            return false;
        }

        log = "";
        return result;
    }
}
