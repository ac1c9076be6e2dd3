# PERSISTENT
# EXPORTVAR: feathers
EXTERNAL GetItemCount(item)
VAR feathers = 0
~ feathers = GetItemCount("FalconerFeather")
Welcome, traveller. #SPEAKER: Falconer
-> opts

== opts ==
* [Ask about the falcon]
    She hunts at dawn.
    -> opts
* {feathers > 0} [Show a feather]
    You have {feathers} feathers! #SPEAKER: Falconer #REMOVEITEM: FalconerFeather
    -> END
* [Wait here]
    Come back later. #LEAVESTORY #CONTINUE
    Welcome back.
    -> opts
