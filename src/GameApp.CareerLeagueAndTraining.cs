/*
 * Builds the career screens and keeps them in step with the career data: a squad-and-training
 * page, a league table with the player's fixtures, and the flow into and out of league matches.
 * BuildTrainingPage creates the widgets and stores them in fields. RefreshTraining and
 * RefreshLeague later rewrite their text, colours and widths from `career` and `selectedSquad`, so
 * the build must run first. OpenCareer shows a page and refreshes both views. StartPlayableMatch
 * records the fixture index, and FinishLeagueMatch reports the score for that index and then
 * clears it. Portrait images share one atlas and, in the Meshy mode, one cutout material, both set
 * at the start of the build.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        private void BuildTrainingPage(Transform parent)
        {
            // The Meshy flag is read once here. It decides both the atlas used by every Portrait
            // call and the UV grid that SetPortrait later applies: 3×3 for Meshy, 8×6 otherwise.
            meshyTrainingPortraits = MeshyAthletesEnabled;
            trainingPortraitAtlas = Resources.Load<Texture2D>(meshyTrainingPortraits ? "Art/MeshyTrainingPortraits" : "Art/TrainingPortraits");
            if (meshyTrainingPortraits)
            {
                // Only the Meshy mode gets a cutout material. Portrait assigns it to each image
                // only when it is not null.
                trainingPortraitMaterial = new Material(Resources.Load<Shader>("UI/PortraitCutout"));
                trainingPortraitMaterial.SetTexture("_PortraitMask", Resources.Load<Texture2D>("Art/MeshyPortraitCutout"));
            }
            RectTransform playerPanel=CareerBox(parent,"Selected Athlete",0f,216f,490f,648f); MetalRule(playerPanel,new Vector2(454f,-32f),new Vector2(2f,584f),new Color(0.12f,0.2f,0.24f));
            RectTransform portrait=CareerBox(playerPanel,"Portrait Frame",36f,32f,418f,334f); portrait.GetComponent<Image>().color=new Color(0.018f,0.035f,0.047f);
            selectedPortrait=Portrait(portrait,"Selected Training Portrait",new Vector2(56f,-14f),new Vector2(306f,306f));
            squadDetail=ChromeLabel(playerPanel,"",new Vector2(36f,-382f),new Vector2(418f,36f),30);
            trainingRoleTrait=Label(playerPanel,"",new Vector2(36f,-430f),new Vector2(418f,36f),16,CareerMuted,FontStyle.Bold);
            // Moving the name label to the last sibling makes it draw above the other panel
            // children, since Unity UI renders siblings in order.
            squadDetail.name="Selected Player Name"; squadDetail.transform.SetSiblingIndex(playerPanel.childCount-1);
            Label(playerPanel,"LEISTUNG  /  EFFEKTIV ZU BASIS 100",new Vector2(36f,-476f),new Vector2(418f,22f),15,CareerMuted,FontStyle.Bold);
            string[] statNames={"TEMPO","WURF","AUFPRALL"};
            for(int i=0;i<3;i++) {
                // Rows are 30 units apart, so the three stats sit at y 508, 538 and 568.
                float rowY=508+i*30f; trainingStatValues[i]=Label(playerPanel,"",new Vector2(128f,-rowY),new Vector2(110f,22f),15,Color.white,FontStyle.Bold);
                RectTransform barTransform=Rect("Stat Bar",playerPanel,new Vector2(0,1),new Vector2(0,1),Vector2.zero,Vector2.zero); barTransform.pivot=new Vector2(0,1); barTransform.anchoredPosition=new Vector2(246f,-rowY-5f); barTransform.sizeDelta=new Vector2(208f,12f);
                Image track=barTransform.gameObject.AddComponent<Image>(); track.color=new Color(0.025f,0.055f,0.07f); track.raycastTarget=false; MetalSurface(track);
                // The 1-unit width is only a placeholder. RefreshTraining sets the real fill width
                // from the effective stat.
                RectTransform fillTransform=Rect("Effective Stat",barTransform,new Vector2(0,1),new Vector2(0,1),Vector2.zero,Vector2.zero); fillTransform.pivot=new Vector2(0,1); fillTransform.anchoredPosition=Vector2.zero; fillTransform.sizeDelta=new Vector2(1f,12f);
                Image fill=fillTransform.gameObject.AddComponent<Image>(); fill.color=CareerAccent; fill.raycastTarget=false; MetalSurface(fill); fill.name="Training Attribute Fill "+i; trainingStatFills[i]=fill;
                // This tick sits at x 160 of the 208-wide track. That equals 208/1.3, which is
                // where RefreshTraining's fill ends for an effective multiplier of exactly 1.0,
                // the base of 100.
                MetalRule(barTransform,new Vector2(160f,-1f),new Vector2(2f,14f),new Color(0.78f,0.9f,0.94f,0.9f));
                Label(playerPanel,statNames[i],new Vector2(36f,-rowY),new Vector2(90f,22f),12,CareerMuted,FontStyle.Bold);
            }
            trainingContactTraits=Label(playerPanel,"",new Vector2(36f,-598f),new Vector2(418f,18f),12,CareerMuted,FontStyle.Normal); trainingContactTraits.name="Contact Profile";
            RectTransform squadPanel=CareerBox(parent,"Persistent Squad",520f,216f,720f,648f);
            Label(squadPanel,"KADER  /  09 ATHLETEN",new Vector2(18f,-16f),new Vector2(684f,35f),22,CareerAccent,FontStyle.Bold);
            for(int i=0;i<9;i++) {
                // `slot` is a per-iteration copy, so each click lambda keeps its own index rather
                // than the final loop value. As an example, i=5 gives column 2 and row 1, which
                // places the button at x 476, y 250.
                int slot=i; int column=i%3,row=i/3;
                float x=16f+column*230f,y=62f+row*188f;
                // A click only changes the selection and redraws. Training happens through the
                // console buttons for whichever slot is selected.
                squadButtons[i]=CareerButton(squadPanel,"",new Vector2(x,-y),new Vector2(218f,174f),()=>{selectedSquad=slot;RefreshTraining();});
                squadLabels[i]=squadButtons[i].GetComponentInChildren<Text>(); squadLabels[i].fontSize=15;
                squadLabels[i].alignment=TextAnchor.LowerCenter;squadLabels[i].horizontalOverflow=HorizontalWrapMode.Wrap;
                squadLabels[i].rectTransform.anchorMin=new Vector2(0,0);squadLabels[i].rectTransform.anchorMax=new Vector2(1,0);squadLabels[i].rectTransform.pivot=new Vector2(.5f,0);squadLabels[i].rectTransform.anchoredPosition=new Vector2(0,24);squadLabels[i].rectTransform.sizeDelta=new Vector2(-32,24);
                squadPortraits[i]=Portrait(squadButtons[i].transform,"Squad Portrait "+slot.ToString("00"),new Vector2(54f,-24f),new Vector2(110f,100f));
            }
            RectTransform upgradePanel=CareerBox(parent,"Training Console",1270f,216f,410f,648f);
            Label(upgradePanel,"TRAININGSKONSOLE",new Vector2(36f,-36f),new Vector2(338f,26f),21,CareerAccent,FontStyle.Bold);
            string[] kinds={"TEMPO","WURFKRAFT","AUFPRALL"}; string[] descriptions={"Laufgeschwindigkeit","Wurfgeschwindigkeit","Kontaktwirkung"};
            for(int i=0;i<3;i++) {
                int kind=i; RectTransform row=CareerBox(upgradePanel,kinds[i],36f,78f+i*170f,338f,166f);
                Label(row,kinds[i],new Vector2(24f,-30f),new Vector2(290f,22f),18,CareerAccent,FontStyle.Bold);
                Label(row,descriptions[i],new Vector2(24f,-56f),new Vector2(290f,18f),14,CareerMuted,FontStyle.Normal);
                trainingLabels[i]=Label(row,"",new Vector2(24f,-79f),new Vector2(290f,18f),14,Color.white,FontStyle.Bold);
                // Five level cells per training kind, stored in trainingLevelCells[kind, cell].
                // RefreshTraining lights the cells below the current level.
                for(int cell=0;cell<5;cell++) { RectTransform cellTransform=Rect("Training Level",row,new Vector2(0,1),new Vector2(0,1),Vector2.zero,Vector2.zero); cellTransform.pivot=new Vector2(0,1); cellTransform.anchoredPosition=new Vector2(24f+cell*58f,-103f); cellTransform.sizeDelta=new Vector2(50f,8f); Image level=cellTransform.gameObject.AddComponent<Image>(); level.color=new Color(.08f,.16f,.19f); level.raycastTarget=false; trainingLevelCells[i,cell]=level; }
                // `kind` is copied per iteration for the closure. The row index is cast to
                // TrainingKind, the same cast RefreshTraining uses to look up the cost.
                trainingButtons[i]=CareerButton(row,"",new Vector2(24f,-116f),new Vector2(290f,30f),()=>TrainSelected((TrainingKind)kind));
                trainingButtons[i].GetComponentInChildren<Text>().fontSize=14;
            }
            Label(upgradePanel,"+2 % je Stufe  ·  Maximum Stufe 5",new Vector2(36f,-596f),new Vector2(338f,20f),13,CareerMuted,FontStyle.Normal);
        }
        /// <summary>
        /// Creates a top-left-anchored, non-raycast RawImage that shows the whole atlas until
        /// SetPortrait narrows its uvRect to one cell.
        /// </summary>
        private RawImage Portrait(Transform parent,string name,Vector2 position,Vector2 size)
        {
            RectTransform t=Rect(name,parent,new Vector2(0,1),new Vector2(0,1),Vector2.zero,Vector2.zero);t.pivot=new Vector2(0,1);t.anchoredPosition=position;t.sizeDelta=size;
            RawImage image=t.gameObject.AddComponent<RawImage>();image.texture=trainingPortraitAtlas;image.raycastTarget=false;
            if(trainingPortraitMaterial!=null) image.material=trainingPortraitMaterial;
            return image;
        }
        private void SetPortrait(RawImage image,int characterId)
        {
            if(image==null||trainingPortraitAtlas==null) return;
            // The Meshy atlas is a 3×3 grid addressed by a resolved source index. Because UV
            // origin is bottom-left, rows are counted down from the top. For example, source 4
            // gives column 1 and row 1, so the rect is (1/3, 1/3, 1/3, 1/3).
            if(meshyTrainingPortraits){int source=MeshyMatchAthlete.ResolveSourceIndex(characterId);image.uvRect=new Rect((source%3)/3f,1f-((source/3+1)/3f),1f/3f,1f/3f);return;}
            // The default atlas is 8 columns by 6 rows. For example, characterId 10 gives column 2
            // and row 1, so the rect is (0.25, 1−2/6 ≈ 0.667, 0.125, ≈0.167).
            int column=characterId%8;int row=characterId/8;image.uvRect=new Rect(column/8f,1f-((row+1)/6f),1f/8f,1f/6f);
        }
        private void OpenCareer(bool training)
        {
            // Pauses the game and hides every other screen, so only the management screen stays
            // visible.
            paused=true;menu.SetActive(false);hud.SetActive(false);pause.SetActive(false);result.SetActive(false);help.SetActive(false);options.SetActive(false);management.SetActive(true);
            leaguePage.SetActive(!training);
            trainingPage.SetActive(training);rosterPage.SetActive(false);
            // Scales the training page down to fit a 1680-wide layout, but never above 1. A parent
            // 1260 wide gives a scale of 0.75. Only the training page is scaled here.
            arena.SetShowcase(true);RectTransform page=trainingPage.GetComponent<RectTransform>();page.pivot=new Vector2(0,1);page.offsetMin=page.offsetMax=Vector2.zero;float fit=Mathf.Min(1f,((RectTransform)page.parent).rect.width/1680f);page.localScale=new Vector3(fit,fit,1f);
            // Both views are refreshed whichever page is shown, so switching pages later shows
            // current data.
            careerHeading.text=training?"KADER & TRAINING":"SAISON "+career.Data.Season+"  /  LIGA";RefreshLeague();RefreshTraining();
            // A non-empty SaveError replaces the help text with the save-lock message.
            careerMessage.text=career.SaveError==null||career.SaveError.Length==0?(training?"Den gewählten Athleten nutzt du auch in ÜBEN. Training wird gespeichert. BANK & TRANSFERS: Wechsel und Gruppentraining. ESC: Hauptmenü.":"Gegnertraining steigt alle 2 Saisons um 1 Stufe, bis maximal Stufe 5. Fortschritt wird automatisch gespeichert."):("Speichern gesperrt: "+career.SaveError);
            // Gives keyboard and gamepad navigation a starting point: the selected squad button or
            // the league start button.
            EventSystem.current.SetSelectedGameObject((training?squadButtons[selectedSquad]:leagueStartButton).gameObject);
        }
        private void RefreshLeague()
        {
            careerBalance.text=career.Coins+" MÜNZEN";
            // Standings are written row by row into tableRows and tableStats. Club 0 is
            // highlighted as the player's club.
            LeagueStanding[] standings=career.Standings();
            for(int i=0;i<standings.Length;i++)
            {
                LeagueStanding row=standings[i];
                tableRows[i].text=(i+1)+"  "+CareerProgress.ClubNames[row.Club].ToUpperInvariant();
                tableRows[i].color=row.Club==0?CareerAccent:Color.white;
                // The seventh-from-last column value is the goal difference, For minus Against.
                string[] values={row.Played.ToString(),row.Wins.ToString(),row.Draws.ToString(),row.Losses.ToString(),
                    row.For+" : "+row.Against,(row.For-row.Against).ToString(),row.Points.ToString()};
                for(int column=0;column<values.Length;column++) { tableStats[i,column].text=values[column];tableStats[i,column].color=tableRows[i].color; }
            }
            foreach(LeagueFixture fixture in career.Data.Fixtures)
            {
                // Keeps only fixtures involving club 0. Each one fills the row for its round.
                if(fixture.Home!=0&&fixture.Away!=0) continue;
                int opponent=fixture.Home==0?fixture.Away:fixture.Home;
                // The score is shown from club 0's side. For an away game with HomeScore 2 and
                // AwayScore 1, the text is "1:2".
                string score=fixture.Played?(fixture.Home==0?fixture.HomeScore+":"+fixture.AwayScore:fixture.AwayScore+":"+fixture.HomeScore):"—";
                fixtureRows[fixture.Round].text=(fixture.Round+1).ToString("00")+"  "+(fixture.Home==0?"HEIM":"AUSW.")+"  "+CareerProgress.ClubNames[opponent];
                // The current round takes precedence and is drawn in the accent colour. Otherwise
                // played rounds are muted and open rounds are white.
                fixtureRows[fixture.Round].color=fixture.Round==career.Data.Round?CareerAccent:fixture.Played?CareerMuted:Color.white;
                fixtureResults[fixture.Round].text=fixture.Played?score:(fixture.Round==career.Data.Round?"NÄCHSTES":"OFFEN");
                fixtureResults[fixture.Round].color=fixture.Round==career.Data.Round?CareerAccent:fixture.Played?Color.white:CareerMuted;
            }
            fixtureHighlight.gameObject.SetActive(!career.SeasonCompleted);
            // Rows are 45 units apart from y −115, so round 2 puts the highlight at −205.
            fixtureHighlight.rectTransform.anchoredPosition=new Vector2(12,-115-career.Data.Round*45f);
            LeagueFixture next=career.NextPlayerFixture();
            if(career.SeasonCompleted){
                // Place is the index of club 0 in the standings plus one.
                leagueSummary.text="SAISON BEENDET  ·  PLATZ "+(Array.FindIndex(standings,row=>row.Club==0)+1);
                roundSummary.text="Meister: "+CareerProgress.ClubNames[standings[0].Club]+"\nKader, Training und Münzen bleiben erhalten.";
                leagueStartLabel.text="NÄCHSTE SAISON";
            } else {
                int opponent=next.Home==0?next.Away:next.Home;
                leagueSummary.text="SPIELTAG "+( career.Data.Round+1)+"  ·  VOLT RAVENS vs. "+CareerProgress.ClubNames[opponent].ToUpperInvariant();
                // Each opponent training level is shown as +2 %. `difficulty` indexes a
                // three-entry array, so it must be 0 to 2.
                roundSummary.text=(next.Home==0?"Heimspiel":"Auswärtsspiel")+" · "+new[]{"Einstieg","Normal","Hart"}[difficulty]+" · GEGNERBONI NUR IN DER LIGA\n<size=21><b><color=#"+ColorUtility.ToHtmlStringRGB(CareerAccent)+">TEMPO +"+career.OpponentTrainingLevel(opponent,TrainingKind.Speed)*2+"% · WURF +"+career.OpponentTrainingLevel(opponent,TrainingKind.Throw)*2+"% · AUFPRALL +"+career.OpponentTrainingLevel(opponent,TrainingKind.Impact)*2+"%</color></b></size>\nTAKTIK: "+MatchSimulation.ClubTacticName(opponent);
                leagueStartLabel.text="SPIELTAG STARTEN";
            }
            // League play is blocked while saving is locked. StartPlayableMatch checks the same
            // condition.
            leagueStartButton.interactable=string.IsNullOrEmpty(career.SaveError);
        }
        private void RefreshTraining()
        {
            careerBalance.text=career.Coins+" MÜNZEN";
            for(int i=0;i<9;i++)
            {
                SquadMember member=career.Data.Squad[i];CharacterProfile memberProfile=CharacterRoster.Get(member.CharacterId);
                // Slot 0 is always labelled as the goalkeeper and all other slots as field
                // players.
                squadLabels[i].text=(i==selectedSquad?"◆  ":"")+memberProfile.Name+"  ·  "+(i==0?"TOR":"FELD");
                squadButtons[i].GetComponent<Image>().color=i==selectedSquad?new Color(.045f,.24f,.30f):new Color(.035f,.08f,.11f);
                SetPortrait(squadPortraits[i],member.CharacterId);
            }
            SquadMember selected=career.Data.Squad[selectedSquad];CharacterProfile profile=CharacterRoster.Get(selected.CharacterId);
            squadDetail.text=profile.Name.ToUpperInvariant();
            // An aggression above 1 reads as offensive, below 1 as calm, and exactly 1 as
            // balanced.
            trainingRoleTrait.text=(selectedSquad==0?"TORWART":"FELDSPIELER")+"  /  "+profile.Trait.ToUpperInvariant()+"  ·  "+(profile.Aggression>1f?"OFFENSIVE KI":profile.Aggression<1f?"RUHIGE KI":"AUSGEWOGENE KI");
            trainingContactTraits.text="RAUB "+(profile.BallTheft*100f).ToString("0")+"  ·  HALTEN "+(profile.BallControl*100f).ToString("0")+"  ·  WIDERSTAND "+(profile.DamageResistance*100f).ToString("0");
            SetPortrait(selectedPortrait,selected.CharacterId);
            // Effective value is the profile multiplier times (1 + level × 0.02). For example, 1.1
            // at level 3 gives 1.1 × 1.06 = 1.166.
            float[] effective={
                profile.SpeedMultiplier*(1f+selected.Speed*.02f),
                profile.ThrowMultiplier*(1f+selected.Throw*.02f),
                profile.ImpactMultiplier*(1f+selected.Impact*.02f)};
            for(int stat=0;stat<3;stat++) {
                // For 1.166 the text reads "117  ×1.17".
                trainingStatValues[stat].text=Mathf.RoundToInt(effective[stat]*100f)+"  ×"+effective[stat].ToString("0.00");
                // The fill scales against 1.3 and is clamped to the 208-unit track. 1.166 gives
                // about 187 units, and anything at or above 1.3 fills the whole bar.
                trainingStatFills[stat].rectTransform.sizeDelta=new Vector2(208f*Mathf.Clamp01(effective[stat]/1.3f),12f);
            }
            int[] levels={selected.Speed,selected.Throw,selected.Impact};
            for(int i=0;i<3;i++)
            {
                int cost=career.TrainingCost(selectedSquad,(TrainingKind)i);
                trainingLabels[i].text="BONUS +"+(levels[i]*2)+"%  ·  STUFE "+levels[i]+"/5";
                // Button text is chosen in order: maxed, then save-locked, then unaffordable. With
                // a cost of 120 and 80 coins the button shows "FEHLEN 40 MÜNZEN". A maxed stat is
                // never counted as unaffordable.
                bool locked=!string.IsNullOrEmpty(career.SaveError);bool maxed=levels[i]>=5;bool unaffordable=!maxed&&career.Coins<cost;
                trainingButtons[i].GetComponentInChildren<Text>().text=maxed?"MAXIMUM":locked?"SPEICHERN GESPERRT":unaffordable?"FEHLEN "+(cost-career.Coins)+" MÜNZEN":"TRAINIEREN  ·  "+cost+" MÜNZEN";
                trainingButtons[i].interactable=!maxed&&!unaffordable&&!locked;
                for(int cell=0;cell<5;cell++) trainingLevelCells[i,cell].color=cell<levels[i]?CareerAccent:new Color(.08f,.16f,.19f);
            }
        }
        private void TrainSelected(TrainingKind kind)
        {
            // The outcome and any error text come from career.TryTrain. The page is then redrawn
            // either way, so coins, levels and button states stay current.
            if(career.TryTrain(selectedSquad,kind,out string error)) careerMessage.text=CharacterRoster.Get(career.Data.Squad[selectedSquad].CharacterId).Name+" wurde trainiert. Fortschritt gespeichert.";else careerMessage.text=error;
            RefreshTraining();
        }
        private void StartLeagueMatch()
        {
            // After the last round, the start button moves to the next season instead of starting
            // a match, then reopens the league page. If that step fails, its error is shown.
            if(career.SeasonCompleted)
            {
                if(!career.StartNextSeason(out string error)) careerMessage.text=error;
                OpenCareer(false);
                return;
            }
            StartPlayableMatch(true);
        }
        private void StartPlayableMatch(bool league)
        {
            // While saving is locked, a league request just reopens the league page. Friendly
            // matches still start.
            if(league&&!string.IsNullOrEmpty(career.SaveError)) { OpenCareer(false);return; }
            // A friendly match stores −1 as its fixture index. FinishLeagueMatch treats that as
            // "nothing to record".
            leagueMatch=league;activeLeagueFixture=league?career.NextPlayerFixture().Index:-1;
            // Outside the league, the opponent defaults to club 1. In the league it is whichever
            // side of the next fixture is not club 0.
            LeagueFixture summaryFixture=league?career.NextPlayerFixture():null;opponentClub=summaryFixture==null?1:summaryFixture.Home==0?summaryFixture.Away:summaryFixture.Home;
            simulation.StartMatch(difficulty);SetPracticeLabels(false);
            // Career bonuses are applied except in QA runs, unless one of the listed QA career
            // flags is set.
            if(!qa||qaCareer||qaLeagueTraining||qaTrainingConsole)career.ApplyTo(simulation,opponentClub,league);
            arena.ResetInterpolation(simulation);paused=false;
            menu.SetActive(false);management.SetActive(false);pause.SetActive(false);result.SetActive(false);help.SetActive(false);options.SetActive(false);hud.SetActive(true);
            arena.SetShowcase(false);
            // Clears queued input and the timestep accumulator, so input and time from the menus
            // do not carry into the new match.
            pressQueued=releaseQueued=held=false;accumulator=0;suppressMatchAction=true;opponentName.text=CareerProgress.ClubNames[opponentClub].ToUpperInvariant();resultActionText.text=league?"ZUR LIGA":"REVANCHE";
            eventText.text=league?"LIGA  ·  SPIELTAG "+(career.Data.Round+1):"BEREIT?  BALL GEWINNEN. ARENA BEHERRSCHEN.";
            // Clearing the UI selection keeps the now-hidden menu buttons from taking submit
            // presses during play.
            toastTime=3f;UpdateHUD(0f);EventSystem.current.SetSelectedGameObject(null);
        }
        private void FinishLeagueMatch()
        {
            // Only a league match with a recorded fixture reports a result.
            if(!leagueMatch||activeLeagueFixture<0) return;
            // If recording fails, the error is appended to the result text and the fixture index
            // is kept.
            if(!career.CompleteRound(activeLeagueFixture,simulation.Score[0],simulation.Score[1],out string error)){ resultText.text+="\n<size=18>"+error+"</size>";return; }
            // Resetting the index means a second call cannot record the same fixture twice.
            activeLeagueFixture=-1;resultText.text+="\n<size=18>Spieltag gespeichert · "+career.Coins+" Münzen</size>";
        }
        private void ContinueAfterMatch()
        {
            // After a league match the player goes back to the league page. Otherwise BeginMatch
            // starts another match.
            if(leagueMatch) { OpenCareer(false); return; }
            BeginMatch();
        }
        /// <summary>
        /// QA runs store their bindings under a separate preference key.
        /// </summary>
        private string KeyboardPreferenceKey { get { return qa?"ralbeLorQaKeyboardBindingsV1":"keyboardBindingsV1"; } }
        private void LoadKeyboardBindings()
        {
            // An absent key yields an empty string here. `trusted` is simply TryLoad's return
            // value.
            bool trusted = KeyboardBindings.TryLoad(PlayerPrefs.GetString(KeyboardPreferenceKey,""), out keyboardBindings);
            // The warning text and orange colour appear only when a stored value exists and
            // TryLoad fails. A missing key shows the normal prompt. The labels are skipped
            // entirely while bindingStatus has not been created.
            if(bindingStatus!=null){ RefreshBindingLabels(); bindingStatus.text=trusted || !PlayerPrefs.HasKey(KeyboardPreferenceKey)?"Belegung wählen und die gewünschte Taste drücken. Änderungen werden gespeichert.":"Gespeicherte Belegung ungültig. Standard aktiv; wähle neue Tasten oder stelle den Standard wieder her."; bindingStatus.color=trusted || !PlayerPrefs.HasKey(KeyboardPreferenceKey)?new Color(.23f,.88f,1f):new Color(1f,.67f,.35f); }
        }
    }
}
