#!/bin/bash
# Builds the installer, then runs it as a user would, each case in a fresh program folder.
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src" -o "$root/out" -nologo -v q >/dev/null || exit 1
passed=0 failed=0
base=$(mktemp -d)
chmod 755 "$base"
trap 'rm -rf "$base"' EXIT
# A copy, so that the unprivileged cases reach it wherever the checkout lies.
cp -r "$root/stubs" "$base" && export PATH="$base/stubs:$PATH"

# A program folder with its config, two dependencies and the product's package.
setup() {
  dir=$(mktemp -d -p "$base")
  chmod 777 "$dir"
  cp "$root"/out/OfflineInstaller.exe* "$dir"
  mkdir "$dir/Dependencies"
  for f in Dependencies/A.appx Dependencies/B.msix App.msix; do printf 'PK\3\4' > "$dir/$f"; done
}

run() { (cd "$dir" && "$@" >/dev/null 2>&1); code=$?; }
unprivileged() { setpriv --reuid=65534 --regid=65534 --clear-groups "$@"; }

# check NAME EXIT PATTERN...: the exit code, and each pattern in the log (one led by ! must be absent).
check() {
  local name=$1 ok=1 p
  [ "$code" = "$2" ] || ok=0
  log=$(cat "$dir"/Install-App-Offline_*.log 2>/dev/null)
  for p in "${@:3}"; do
    if [ "${p:0:1}" = '!' ]; then grep -q -- "${p:1}" <<<"$log" && ok=0; else grep -q -- "$p" <<<"$log" || ok=0; fi
  done
  if [ $ok = 1 ]; then passed=$((passed + 1)); echo "PASS $name"; else failed=$((failed + 1)); printf 'FAIL %s (exit %s)\n%s\n' "$name" "$code" "$log"; fi
}

provisioned='Add-AppxProvisionedPackage: installed .*/Dependencies/'
setup; run mono OfflineInstaller.exe
check install 0 "Script directory: $dir" "${provisioned}A.appx" "${provisioned}B.msix" "Add-AppxPackage: installed $dir/App.msix" 'App installation completed successfully'

setup; other=$(mktemp -d -p "$base"); printf 'PK\3\4' > "$other/Other.msix"; sed -i 's/"true"/"TRUE"/' "$dir/OfflineInstaller.exe.config"
run mono OfflineInstaller.exe "$other/Other.msix"
check 'install an explicit package' 0 "Add-AppxPackage: installed $other/Other.msix" '!App.msix'

setup; run mono OfflineInstaller.exe --install-prerequisites
check 'prerequisites as administrator' 0 "${provisioned}A.appx" "${provisioned}B.msix" '!Add-AppxPackage'

setup; run unprivileged mono OfflineInstaller.exe --install-prerequisites
check 'prerequisites refused without administrator' 1 'requires administrator' '!Add-Appx'

setup; run unprivileged mono OfflineInstaller.exe
check 'install without administrator' 1 'elevated copy' 'requires administrator' 'failed with exit code 1' '!Add-Appx'

setup; rm -r "$dir/Dependencies"; run mono OfflineInstaller.exe
check 'missing dependencies folder' 1 'ERROR: Dependencies folder not found' '!Add-Appx'

setup; rm "$dir/App.msix"; run mono OfflineInstaller.exe
check 'no package found' 1 'ERROR: No .msix' '!Add-Appx'

setup; echo junk > "$dir/Dependencies/B.msix"; run mono OfflineInstaller.exe
check 'dependency rejected' 1 "${provisioned}A.appx" 'B.msix is not a package' 'ERROR: Failed to install prerequisite' '!Add-AppxPackage:'

setup; mv "$dir/Dependencies" "$dir/Deps"; sed -i 's/"true"/"false"/; s/"Dependencies"/"Deps"/' "$dir/OfflineInstaller.exe.config"
run mono OfflineInstaller.exe
check 'settings' 0 'Installing prerequisite B.msix' 'App installation completed successfully' '!Script directory' '!Dependency package' '!: installed'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
