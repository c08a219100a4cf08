// Stand-in for the iTween animation library's MoveTo along a path (written for this project; not iTween's code).
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class iTween {
    public enum EaseType { easeInOutSine }

    public static Hashtable Hash(params object[] args) {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i].ToString().ToLowerInvariant()] = args[i + 1];
        return table;
    }

    // Keys: "path" (Vector3[]), "time", "islocal", "movetopath" (default true: start from where the
    // object is), "easetype", "oncomplete" (an Action). Runs on the engine's frames as a tween.
    public static void MoveTo(GameObject target, Hashtable args) {
        Transform tr = target.transform;
        Vector3[] path = args["path"] as Vector3[] ?? new Vector3[0];
        bool local = args["islocal"] is bool qLocal && qLocal;
        bool fromHere = !(args["movetopath"] is bool qMove) || qMove || path.Length == 0;
        Ease ease = args["easetype"] is EaseType e ? Enum.Parse<Ease>(e.ToString().Replace("ease", ""), true) : Ease.OutQuad;
        var done = args["oncomplete"] as Action;
        PathCurve curve = null;
        DOTween.Add(tr, Convert.ToSingle(args["time"] ?? 1f), () => {
            Vector3 here = local ? tr.localPosition : tr.position;
            curve = fromHere ? new PathCurve(here, path, PathType.CatmullRom, 10)
                             : new PathCurve(path[0], path.Skip(1).ToArray(), PathType.CatmullRom, 10);
        }, v => {
            if (local) tr.localPosition = curve.At(v);
            else tr.position = curve.At(v);
        }).SetEase(ease).OnComplete(() => done?.Invoke());
    }
}
